/*
 * Drives the setup flow by showing one setup screen at a time in the setup_layout container and
 * swapping fragments by name. Fragments move between steps by calling the public Show methods, and
 * the model fields carry the registration or Wi-Fi config data from one step to the next. The
 * activity also keeps the Play Services security provider updated: it retries after resume when an
 * install fails and exits the app when no update is possible. It forwards OTP text from an SMS
 * receiver to the OTP screen and asks for confirmation before Back closes the activity.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Support.V7.App;
using Android.Views;

using Microsoft.AppCenter.Analytics;


using MIRINOR.Common.Model;
using MIRINOR.Common.Portable;

using AAutoFill = Android.Views.Autofill;
using Android.Gms.Security;
using Android.Gms.Common;
using System;
using MIRINOR.Droid.Common.Sms;
using MIRINOR.Droid.Common.Helper;
using Android.Support.V4.Content;
using Android.Support.V4.App;

namespace MIRINOR.Droid.Views
{
    [Activity(Label = "@string/app_name", Theme = "@style/AppTheme.NoActionBar", ScreenOrientation = ScreenOrientation.Portrait, WindowSoftInputMode = SoftInput.AdjustResize)]
    public class SetupView : AppCompatActivity, OnSmsReceivedListener, Android.Gms.Security.ProviderInstaller.IProviderInstallListener
    {
        /// <summary>
        /// Set when a provider install fails so that OnPostResume makes one more attempt; cleared
        /// on success and after each post-resume check.
        /// </summary>
        private Boolean retryProviderInstall;

        /// <summary>
        /// Created only by istartSMSReceiver and unregistered in OnDestroy; null means no receiver
        /// is registered.
        /// </summary>
        private SmsReceiver smsReceiver;
        /// <summary>
        /// The last fragment handed to SwitchView; onSmsReceived checks it to decide where an
        /// incoming OTP goes.
        /// </summary>
        private Android.Support.V4.App.Fragment currentFrag;

        private View layout;

        /// <summary>
        /// Data shared with the OTP and Email screens. The Welcome and Provider transitions reset
        /// both fields to null, while ShowOTPFragment and ShowEmailConfigFragment set the one field
        /// their screen reads.
        /// </summary>
        public UserRegistrationModel registration = null;
        public WifiConfigModel config = null;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // Update the Security Provider ASAP
            // But, we cannot rely on this to cover requests before PostResume event
            // So, we handle the SSL_HANDSHAKE_NOT_COMPLETED issue by retrying once the app has resumed
            ProviderInstaller.InstallIfNeededAsync(ApplicationContext, this);

            // The fullscreen flag is only applied at API level 11 or higher.
            if ((int)Build.VERSION.SdkInt >= 11)
            {
                Window.SetFlags(WindowManagerFlags.Fullscreen, WindowManagerFlags.Fullscreen);
            }

            // Published through the app-wide static so that fragments and the provider dialogs can
            // reach this activity.
            WirelessSGApp.CurrentActivity = this;
            RequestedOrientation = Android.Content.PM.ScreenOrientation.Portrait;
            
            SetContentView(Resource.Layout.setup);
            layout = FindViewById(Resource.Id.setup_layout);

            // With no stored "firstrun" value the default of true applies, so the Terms screen is
            // shown; otherwise setup starts at Welcome.
            if (isFirstRun())
            {
                ShowFragment("Terms");
            }
            else
            {
                ShowFragment("Welcome");
            }
        }

        private Boolean isFirstRun()
        {
            return PreferenceHelper.GetValueOrDefault("firstrun", true);
        }

        protected override void OnResume()
        {
            base.OnResume();
        }

        protected override void OnPostResume()
        {
            base.OnPostResume();

            // we retry the provider install here to resolve the SSL_HANDSHAKE_NOT_COMPLETED
            if(retryProviderInstall)
            {
                // Uses the activity as the context here, unlike the ApplicationContext call in
                // OnCreate; a failure reported through OnProviderInstallFailed sets the flag
                // again.
                ProviderInstaller.InstallIfNeededAsync(this, this);
            }

            // Cleared whether or not a retry was started, so each post-resume makes at most one
            // retry.
            retryProviderInstall = false;
        }

        protected override void OnPause()
        {
            base.OnPause();
        }

        protected override void OnDestroy()
        {
            // Prevents UnregisterReceiver from being called when startSMSReceiver never registered
            // a receiver.
            if (smsReceiver != null)
            {
                UnregisterReceiver(smsReceiver);
                smsReceiver = null;
            }
            base.OnDestroy();
        }

        public void ShowWelcomeFragment()
        {
            // Going back to Welcome discards any registration and config collected so far.
            this.registration = null;
            this.config = null;

            ShowFragment("Welcome");
        }

        public void ShowProviderFragment()
        {
            this.registration = null;
            this.config = null;

            ShowFragment("Provider");
        }

        public void ShowProviderFragmentWithDOB()
        {
            this.registration = null;
            this.config = null;

            ShowFragment("ProviderWithDOB");
        }

        public void ShowEmailConfigFragment(WifiConfigModel config)
        {
            this.config = config;

            ShowFragment("Email");
        }

        public void ShowOTPFragment(UserRegistrationModel registration)
        {
            this.registration = registration;

            ShowFragment("OTP");
        }

        /// <summary>
        /// Maps a screen name to a new fragment instance. Names are case-sensitive, and an
        /// unmatched name leaves the current screen in place. The OTP and Email screens receive
        /// whatever registration or config is stored at call time, so the setter methods must run
        /// first.
        /// </summary>
        public void ShowFragment(string fragmentname)
        {
            if (fragmentname == "Welcome")
            {
                SwitchView(this, new SetupWelcomeFrag());
            }
            else if (fragmentname == "Provider")
            {
                SwitchView(this, new SetupProviderFrag());
            }
            else if (fragmentname == "ProviderWithDOB")
            {
                SwitchView(this, new SetupProviderFragWithDOB());
            }            
            else if (fragmentname == "OTP")
            {
                SwitchView(this, new SetupOTPFrag(this.registration));
            }
            else if (fragmentname == "Email")
            {
                SwitchView(this, new SetupEmailConfigFrag(this.config));
            }
            else if (fragmentname == "Terms")
            {
                SwitchView(this, new SetupTermsFrag());
            }
        }

        /// <summary>
        /// Replaces whatever fragment is in setup_layout with the new one, recording it as
        /// currentFrag before the transaction is committed.
        /// </summary>
        private void SwitchView(FragmentActivity view, Android.Support.V4.App.Fragment fragment)
        {
            this.currentFrag = fragment;

            var trans = view.SupportFragmentManager.BeginTransaction();
            trans.Replace(Resource.Id.setup_layout, fragment);
            trans.Commit();
        }

        /// <summary>
        /// Registers the receiver only once, and only when both RECEIVE_SMS and READ_SMS are
        /// already granted. It requests no permissions, so without them OTP text is never picked up
        /// automatically.
        /// </summary>
        public void startSMSReceiver()
        {
            if (smsReceiver == null)
            {
                if (ContextCompat.CheckSelfPermission(this, Android.Manifest.Permission.ReceiveSms) == (int)Permission.Granted
                    && ContextCompat.CheckSelfPermission(this, Android.Manifest.Permission.ReadSms) == (int)Permission.Granted)
                {
                    istartSMSReceiver();
                }
            }
        }

        private void istartSMSReceiver()
        {
            smsReceiver = new SmsReceiver();
            smsReceiver.setOnSmsReceivedListener(this);
            // Listens for the system SMS_RECEIVED broadcast; extracting the OTP is left to
            // SmsReceiver, which calls onSmsReceived on this activity.
            RegisterReceiver(smsReceiver, new IntentFilter("android.provider.Telephony.SMS_RECEIVED"));
        }

        public void onSmsReceived(string otp)
        {
            // An OTP that arrives while another screen is shown is dropped.
            if(currentFrag is SetupOTPFrag)
            {
                ((SetupOTPFrag)currentFrag).onSmsReceived(otp);
            }
        }         

        public void CloseActivity()
        {
            Finish();
        }

        /// <summary>
        /// Switches the soft keyboard to resize mode and, from API 21, also applies the
        /// AndroidBug5497Workaround helper to this activity.
        /// </summary>
        public void ResizeActivity()
        {
            Window.SetSoftInputMode(SoftInput.AdjustResize);

            if ((int)Build.VERSION.SdkInt >= 21)
            {
                AndroidBug5497Workaround.assistActivity(this, WindowManager);
            }
        }

        /// <summary>
        /// Base handling is skipped, so Back never pops fragments or closes the activity directly;
        /// it always goes through the exit confirmation.
        /// </summary>
        public override void OnBackPressed()
        {
            doExit();
        }

        private void doExit()
        {
            var builder = new Android.Support.V7.App.AlertDialog.Builder(this);
            builder.SetPositiveButton("Exit", (sender, args) =>
            {
                Finish();
            });
            // Cancel does nothing beyond the dialog's own dismissal.
            builder.SetNegativeButton("Cancel", (sender, args) =>
            {
            });
            builder.SetMessage("Please confirm if you would like to exit the application.");
            builder.SetTitle("Confirm Exit");
            builder.Show();
        }

        public void OnProviderInstallFailed(int errorCode, Intent recoveryIntent)
        {
            // Set first so that the next OnPostResume retries the install, whichever branch
            // follows.
            retryProviderInstall = true;
            // A resolvable error offers the user a retry; any other error goes straight to the
            // exit dialog.
            if (GoogleApiAvailability.Instance.IsUserResolvableError(errorCode))
            {
                // The dialog is built on the UI thread with the current activity as context, and
                // it cannot be dismissed without choosing a button.
                RunOnUiThread(new Action(() =>
                {
                    var alert = new Android.App.AlertDialog.Builder(WirelessSGApp.CurrentActivity);
                    alert.SetTitle("Error");
                    alert.SetMessage("There was an error updating Google Play Services. Click \"RETRY\" to update.");
                    alert.SetCancelable(false);
                    alert.SetPositiveButton("Retry", (senderAlert, args) =>
                    {
                        // Retry restarts the install, and another failure comes back to this
                        // method.
                        ProviderInstaller.InstallIfNeededAsync(this, this);
                    });
                    alert.SetNegativeButton("Cancel", (senderAlert, args) =>
                    {
                        onProviderInstallerNotAvailable();
                    });
                    Dialog dialog = alert.Create();
                    dialog.Show();
                }));
            }
            else
            {
                onProviderInstallerNotAvailable();
            }
        }

        public void OnProviderInstalled()
        {
            // Success cancels any pending post-resume retry.
            retryProviderInstall = false;
            System.Console.WriteLine("Entered OnProviderInstalled");
        }

        private void onProviderInstallerNotAvailable()
        {
            RunOnUiThread(new Action(() =>
            {
                var alert = new Android.App.AlertDialog.Builder(WirelessSGApp.CurrentActivity);
                alert.SetTitle("Error");
                alert.SetMessage("The Google Play Services cannot be updated. The app is in a vulnerable state. Click \"OK\" to exit the application.");
                alert.SetCancelable(false);
                alert.SetPositiveButton("OK", (senderAlert, args) =>
                {
                    // FinishAffinity closes this activity and those below it with the same task
                    // affinity.
                    FinishAffinity();
                });
                Dialog dialog = alert.Create();
                dialog.Show();
            }));
        }
    }
}
