/*
 * Launcher splash screen: on each resume it runs the app's Init on a background task and, once
 * that finishes, opens SetupView from the UI thread. NoHistory keeps the splash out of the back
 * stack. A permission result that PermissionHelper identifies as the location request reruns the
 * same startup work; other results go to the base handler.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.OS;
using Android.Runtime;
using Android.Support.V4.App;
using Android.Support.V7.App;
using Android.Support.V4.Content;
using System.Threading.Tasks;
using Android.Views;
using Android.Appwidget;
using MIRINOR.Droid.Helper;

namespace MIRINOR.Droid.Views
{
    [Activity(Icon = "@mipmap/ic_launcher", 
        MainLauncher = true, NoHistory = true, ScreenOrientation = ScreenOrientation.Portrait,
        Theme = "@style/AppTheme.Splash")]
    public class SplashView : AppCompatActivity, ActivityCompat.IOnRequestPermissionsResultCallback
    {        
        private View layout;
        bool permissionreqstarted = false;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            SetContentView(Resource.Layout.Splash);
            layout = FindViewById(Resource.Id.splash_layout);
        }

        protected override void OnResume()
        {
            base.OnResume();

            InitiateBackgroundWorker();
        }

                
        public void InitiateBackgroundWorker()
        {
            // Created unstarted so the continuation is attached before Start; the continuation
            // runs whether Init completes or throws.
            Task task = new Task(() =>
            {
                WirelessSGApp.Instance.Init();
            });

            // FromCurrentSynchronizationContext captures the UI thread's context here, so
            // StartActivity runs on the UI thread; this requires the method to be called from the
            // UI thread, as OnResume does.
            task.ContinueWith(t =>
                this.StartActivity(new Intent(Application.Context, typeof(SetupView)))
            , TaskScheduler.FromCurrentSynchronizationContext());

            task.Start();
        }

        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Android.Content.PM.Permission[] grantResults)
        {
            if (PermissionHelper.OnRequestPermissionsResult(requestCode, permissions, grantResults) == PermissionHelper.REQUEST_LOCATION)
            {
                InitiateBackgroundWorker();
            }
            else
            {
                base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
            }
        }
    }
}
