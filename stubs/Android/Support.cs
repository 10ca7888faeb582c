// Stand-in for the Xamarin bindings of the Android support libraries (V4 App/Content, V7 App/Widget,
// Design), Google Play services (Common, Security) and the Pinview (com.goodiebag.pinview), holding
// what the app calls. Play services answer as the stand-in device is set (installed, or a
// resolvable or an unresolvable failure).
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidDevice;

namespace Android.Support.V4.App
{
    public class Fragment : Java.Lang.Object
    {
        internal FragmentActivity activity;
        internal View view;

        public FragmentActivity Activity => activity;

        public Context Context => activity;

        public virtual void OnCreate(Bundle savedInstanceState) { }

        public virtual View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState) => null;

        public void StartActivity(Intent intent) => activity.StartActivity(intent);
    }

    public class FragmentActivity : Activity
    {
        private FragmentManager supportFragmentManager;

        public FragmentManager SupportFragmentManager => supportFragmentManager ?? (supportFragmentManager = new FragmentManager(this));
    }

    public class FragmentManager : Java.Lang.Object
    {
        private readonly FragmentActivity activity;
        private readonly List<(int Container, Fragment Fragment)> added = new List<(int, Fragment)>();
        private int commits;

        internal FragmentManager(FragmentActivity activity) { this.activity = activity; }

        public FragmentTransaction BeginTransaction() => new FragmentTransaction(this);

        internal int Commit(List<(int Container, Fragment Fragment)> replaces)
        {
            activity.device.Post(() =>
            {
                if (activity.finished) return;
                foreach (var (containerId, fragment) in replaces)
                {
                    var container = activity.FindViewById(containerId) as ViewGroup
                        ?? throw new ArgumentException("No view found for id 0x" + containerId.ToString("x") + " for fragment " + fragment.GetType().Name);
                    foreach (var old in added.Where(a => a.Container == containerId).ToList())
                    {
                        if (old.Fragment.view != null) container.RemoveView(old.Fragment.view);
                        added.Remove(old);
                    }
                    fragment.activity = activity;
                    // Only OnCreate and OnCreateView run, each with a null Bundle, unlike Android,
                    // which also calls OnAttach, OnActivityCreated, OnStart and OnResume.
                    fragment.OnCreate(null);
                    fragment.view = fragment.OnCreateView(new LayoutInflater(activity), container, null);
                    if (fragment.view != null) container.AddView(fragment.view);
                    added.Add((containerId, fragment));
                }
            });
            // Returns a running count of commits, whereas Android returns a back stack entry id
            // only after AddToBackStack and a negative number otherwise.
            return ++commits;
        }
    }

    public class FragmentTransaction : Java.Lang.Object
    {
        private readonly FragmentManager manager;
        private readonly List<(int, Fragment)> replaces = new List<(int, Fragment)>();

        internal FragmentTransaction(FragmentManager manager) { this.manager = manager; }

        public FragmentTransaction Replace(int containerViewId, Fragment fragment)
        {
            replaces.Add((containerViewId, fragment));
            return this;
        }

        /// <summary>
        /// The same transaction can be committed again here, while Android throws once commit has
        /// already been called on it.
        /// </summary>
        public int Commit() => manager.Commit(replaces);
    }

    public class ActivityCompat : Java.Lang.Object
    {
        public static bool ShouldShowRequestPermissionRationale(Activity activity, string permission) =>
            Device.Of.ShouldShowRationale(permission);

        public static void RequestPermissions(Activity activity, string[] permissions, int requestCode) =>
            Device.Of.RequestPermissions(activity, permissions, requestCode);

        public interface IOnRequestPermissionsResultCallback
        {
            void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults);
        }
    }
}

namespace Android.Support.V4.Content
{
    public class ContextCompat : Java.Lang.Object
    {
        public static int CheckSelfPermission(Context context, string permission) =>
            (int)(Device.Of.IsGranted(permission) ? Permission.Granted : Permission.Denied);
    }

    public class FileProvider : Java.Lang.Object
    {
        public static Android.Net.Uri GetUriForFile(Context context, string authority, Java.IO.File file) =>
            Device.Of.ContentUri(authority, file.AbsolutePath);
    }
}

namespace Android.Support.V7.App
{
    public class AppCompatActivity : Android.Support.V4.App.FragmentActivity { }

    public class AlertDialog : Dialog
    {
        internal AlertDialog(Context context) : base(context) { }

        public class Builder : Java.Lang.Object
        {
            private readonly AlertDialog dialog;

            public Builder(Context context) { dialog = new AlertDialog(context); }

            public Builder SetTitle(string title) { dialog.title = title; return this; }

            public Builder SetMessage(string message) { dialog.message = message; return this; }

            public Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler) { dialog.AddButton(text, -1, handler); return this; }

            public Builder SetNegativeButton(string text, EventHandler<DialogClickEventArgs> handler) { dialog.AddButton(text, -2, handler); return this; }

            public AlertDialog Show()
            {
                dialog.Show();
                return dialog;
            }
        }
    }
}

namespace Android.Support.V7.Widget
{
    public class Toolbar : ViewGroup { }
}

namespace Android.Support.Design.Widget
{
    public class Snackbar : Java.Lang.Object
    {
        public const int LengthIndefinite = -2;

        internal readonly View view;
        internal readonly string text;
        internal string actionText;
        internal Action<View> action;

        private Snackbar(View view, string text)
        {
            this.view = view;
            this.text = text;
        }

        /// <summary>
        /// The duration is ignored here; on Android it decides how long the bar stays on screen.
        /// </summary>
        public static Snackbar Make(View view, int resId, int duration) => new Snackbar(view, Device.Of.Res.String(resId));

        public Snackbar SetAction(int resId, Action<View> listener)
        {
            actionText = Device.Of.Res.String(resId);
            action = listener;
            return this;
        }

        public void Show() => Device.Of.ShowSnackbar(this);
    }
}

namespace Android.Gms.Common
{
    public class GoogleApiAvailability : Java.Lang.Object
    {
        // ConnectionResult codes the user can resolve: SERVICE_MISSING, SERVICE_VERSION_UPDATE_REQUIRED,
        // SERVICE_DISABLED, SERVICE_INVALID.
        private static readonly int[] resolvable = { 1, 2, 3, 9 };

        private GoogleApiAvailability() { }

        public static GoogleApiAvailability Instance { get; } = new GoogleApiAvailability();

        public bool IsUserResolvableError(int errorCode) => resolvable.Contains(errorCode);
    }
}

namespace Android.Gms.Security
{
    public class ProviderInstaller : Java.Lang.Object
    {
        public static void InstallIfNeededAsync(Context context, IProviderInstallListener listener)
        {
            var device = Device.Of;
            // The outcome is fixed by the device's PlayServices mode rather than by a check of the
            // installed security provider, as on Android.
            device.Post(() =>
            {
                switch (device.PlayServices)
                {
                    case PlayServicesMode.Ok:
                        listener.OnProviderInstalled();
                        break;
                    case PlayServicesMode.Resolvable:
                        // SERVICE_VERSION_UPDATE_REQUIRED, with the intent that would open the store.
                        listener.OnProviderInstallFailed(2, new Intent("android.intent.action.VIEW"));
                        break;
                    default:
                        // INTERNAL_ERROR
                        listener.OnProviderInstallFailed(8, null);
                        break;
                }
            });
        }

        public interface IProviderInstallListener
        {
            void OnProviderInstallFailed(int errorCode, Intent recoveryIntent);
            void OnProviderInstalled();
        }
    }
}

namespace Com.Goodiebag.Pinview
{
    public class Pinview : LinearLayout
    {
        internal int pinLength = 4;
        internal bool typing;
        private string value = "";
        private IPinViewEventListener listener;

        internal Pinview() { Focusable = true; }

        internal override bool TakesText => true;

        public string Value
        {
            get => value;
            set
            {
                CheckThread();
                this.value = new string((value ?? "").Where(char.IsDigit).Take(pinLength).ToArray());
                Changed();
                if (this.value.Length == pinLength) listener?.OnDataEntered(this, typing);
            }
        }

        public void SetPinViewEventListener(IPinViewEventListener listener) { this.listener = listener; }

        public interface IPinViewEventListener
        {
            void OnDataEntered(Pinview p0, bool p1);
        }
    }
}
