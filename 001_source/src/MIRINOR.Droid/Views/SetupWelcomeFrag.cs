/*
 * Welcome step of setup: inflates the welcome layout and wires up two buttons. Next asks the
 * hosting SetupView to show the provider screen that collects date of birth. The other button
 * opens the shared exit dialog with this fragment as its IExitDialog callback, and OnExitDialog
 * then closes the setup activity.
 */
using Android.App;
using Android.OS;
using Android.Support.V4.App;
using Android.Views;
using Android.Widget;
using MIRINOR.Droid.Helper;

namespace MIRINOR.Droid.Views
{
    public class SetupWelcomeFrag : Android.Support.V4.App.Fragment, IExitDialog
    {
        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);

            View view = inflater.Inflate(Resource.Layout.frag_setup_welcome, null);
            
            Button btnNext = view.FindViewById<Button>(Resource.Id.setup_welcome_btn_next);
            btnNext.Click += BtnNext_Click;

            Button btnCancel = view.FindViewById<Button>(Resource.Id.setup_welcome_btn_now);
            btnCancel.Click += BtnCancel_Click;

            return view;
        }

        /// <summary>
        /// Reached through the exit dialog; it assumes the current activity is a SetupView and
        /// casts without checking.
        /// </summary>
        public void OnExitDialog()
        {
            ((SetupView)(WirelessSGApp.CurrentActivity)).CloseActivity();
        }

        private void BtnCancel_Click(object sender, System.EventArgs e)
        {
            ExitDialogHelper.ShowExitDialog(this.Context, this);
        }

        private void BtnNext_Click(object sender, System.EventArgs e)
        {
            Activity activity = WirelessSGApp.CurrentActivity;

            // Does nothing if another activity is current.
            if (activity is SetupView)
            {
                ((SetupView)activity).ShowProviderFragmentWithDOB();
            }
        }
    }
}
