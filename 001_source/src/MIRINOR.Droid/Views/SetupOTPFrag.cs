/*
 * Handles entry of the six-digit SMS OTP, a countdown before a resend is allowed, and a limited
 * number of validation attempts. The entered code reaches BtnNext_Click through the static
 * PINListener.OtpValue. That value is set either when the pin view is filled or by onSmsReceived.
 * Validation runs asynchronously while the countdown is paused. A valid Wi-Fi config moves on to
 * the email step, and every path that leaves this screen stops and disposes the timer first.
 */
using Android.OS;
using Android.Views;
using Android.Widget;
using System;
using Com.Goodiebag.Pinview;
using MIRINOR.Common.AMS;
using MIRINOR.Common.Model;
using MIRINOR.Droid.Helper;
using Android.App;
using MIRINOR.Common.Service;
using System.Timers;
using System.Threading.Tasks;

namespace MIRINOR.Droid.Views
{
    public class SetupOTPFrag : Android.Support.V4.App.Fragment
    {
        Button btnNext;
        Button btnCancel;
        TextView resendbtn;
        Button resendBtn2;
        UserRegistrationModel registration;
        /// <summary>
        /// Decremented for each submitted code. With 5, submissions one to five reach the service
        /// and the sixth is refused, because the check is retryCount &lt; 0.
        /// </summary>
        private int retryCount = WirelessSGConfig.OtpRetries;
        private int waitTime = WirelessSGConfig.OtpResendWaitTime;
        /// <summary>
        /// One more than the wait time because each tick decrements before displaying. With 30, the
        /// first tick shows "30s" and the resend option appears after 31 ticks.
        /// </summary>
        private int countdown = WirelessSGConfig.OtpResendWaitTime + 1;
        Pinview pinView;
        private bool isrunning = false;
        System.Timers.Timer timer = null;
        ProgressDialog progress;



        public SetupOTPFrag(UserRegistrationModel model)
        {
            this.registration = model;
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);
            View v = inflater.Inflate(Resource.Layout.view_otp, null);
            pinView = v.FindViewById<Pinview>(Resource.Id.pinView);
            // The listener writes the entered digits into the static OtpValue, which BtnNext_Click
            // reads.
            pinView.SetPinViewEventListener(new PINListener(this.Activity));
            TextView message = v.FindViewById<TextView>(Resource.Id.OTPText);
            message.Text = "A SMS OTP has been sent to your mobile number +65 " + this.registration.mobile + " for verification.";
            btnNext = v.FindViewById<Button>(Resource.Id.btnNextOTP);
            btnNext.Click += BtnNext_Click;
            btnCancel = v.FindViewById<Button>(Resource.Id.btnCancelOTP);
            btnCancel.Click += BtnCancel_Click;
            resendbtn = v.FindViewById<TextView>(Resource.Id.resendbtn);
            resendBtn2 = v.FindViewById<Button>(Resource.Id.resendBtn2);
            resendBtn2.Click += ResendBtn2_Click;
            // The countdown starts as soon as the view is created.
            StartTimer();
            return v;
        }

        private void ResendBtn2_Click(object sender, EventArgs e)
        {
            // A resend is allowed only after the countdown has reached zero and the timer has
            // stopped. It resets the countdown before restarting the timer.
            if (countdown == 0 && !isrunning)
            {
                countdown = waitTime + 1;
                ServiceLayer.ResendOTP(registration);
                StartTimer();
            }
        }

        private void StartTimer()
        {
            // isrunning prevents a second start while counting. The same timer instance is reused
            // unless UnhookTimer has cleared it.
            if (!isrunning)
            {
                isrunning = true;
                if (timer == null)
                {
                    timer = new System.Timers.Timer();
                    timer.Elapsed += Timer_Elapsed;
                }
                timer.Interval = 1000;
                timer.Enabled = true;
            }
        }

        private void Timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // System.Timers.Timer raises Elapsed on a pool thread, so the countdown and labels are
            // updated on the UI thread. If the activity is gone, the tick is skipped and countdown
            // does not change.
            Activity?.RunOnUiThread(() =>
            {
            countdown--;
            if (countdown == 0)
            {
                resendbtn.Text = "Didn't receive OTP?";
                resendBtn2.Text = "Resend OTP";
                isrunning = false;
                // Stopping at zero also clears isrunning, which ResendBtn2_Click requires.
                timer.Enabled = false;
            }
            else
            {
                resendbtn.Text = "Resend SMS OTP in";
                resendBtn2.Text = countdown + "s";
            }
            });
        }

        private void UnhookTimer()
        {
            // Detaches and disposes the timer. The null check makes repeated calls do nothing, and
            // a later StartTimer builds a new timer.
            if (timer != null)
            {
                timer.Enabled = false;
                timer.Elapsed -= Timer_Elapsed;
                timer.Dispose();
                timer = null;
            }
        }

        public void ShowProviderFragment()
        {
            UnhookTimer();
            Activity activity = WirelessSGApp.CurrentActivity;
            if (activity is SetupView)
            {
                ((SetupView)activity).ShowProviderFragmentWithDOB();
            }
        }

        private void BtnCancel_Click(object sender, EventArgs e)
        {
            UnhookTimer();
            ShowProviderFragment();
        }

        private void PauseTimer()
        {
            // Pausing leaves isrunning set, so no resend can start while validation is in
            // progress.
            if(timer != null && timer.Enabled)
            {
                timer.Enabled = false;
            }
        }

        private void ResumeTimer()
        {
            // Resumes only while countdown is above zero, so a finished countdown stays stopped.
            if(timer != null && countdown > 0)
            {
                timer.Enabled = true;
            }
        }

        private void BtnNext_Click(object sender, EventArgs e)
        {
            // Rejects a missing or partly entered code before the attempt is counted.
            if (PINListener.OtpValue == null || PINListener.OtpValue.Length != 6)
            {
                ToastHelper.ShowMessage(AmsStatusCode.STR_OTP_SIX_DIGITS);
                return;
            }

            retryCount--;

            if (retryCount < 0)
            {
                UnhookTimer();
                ToastHelper.ShowMessage(AmsStatusCode.STR_EXCEED_MAX_TRIES);
                ShowProviderFragment();
                return;
            }
            if (progress == null)
            {
                progress = new ProgressDialog(Context);
                progress.SetTitle("Processing");
                progress.SetMessage("Please wait as we confirm the OTP and configure your device");
            }
            progress.Show();
            PauseTimer();
            WifiConfigModel config = null;
            // The async lambda makes the outer task finish at the first await and return the inner
            // task. Unwrap makes the continuation wait for that inner task, so config is assigned
            // before it is read.
            Task<Task> task = new Task<Task>(async () =>
            {
                config = await ServiceLayer.ValidateOTPAndGetWifiConfig(registration, PINListener.OtpValue);
            });
            task.Unwrap().ContinueWith((t) =>
            {
                progress.Dismiss();
                Activity?.RunOnUiThread(() =>
                {
                    if (config != null)
                    {
                        // A valid config leaves the screen and returns early, skipping
                        // ResumeTimer. Other results show a message and resume the countdown.
                        if (config.status == AmsStatusCode.WIFICONFIG_VALID)
                        {
                            UnhookTimer();
                            ShowEmailConfigFragment(config);
                            return;
                        }
                        else if (config.status == AmsStatusCode.OTP_VALIDATE_INVALID)
                        {
                            ToastHelper.ShowMessage(AmsStatusCode.STR_OTP_INVALID);
                            
                        }
                        else
                        {
                            // Any other status shows the service's error message together with its
                            // return code.
                            ToastHelper.ShowMessage(config.errormessage + " (Code : " + config.retcode + ")");
                        }
                    }
                    else
                    {
                        // A null config means the service call produced no model.
                        ToastHelper.ShowMessage("We could not communicate with the service provider. Please check your network connectivity and contact the service provider.");
                    }
                    ResumeTimer();
                }
                 );
            }, TaskScheduler.FromCurrentSynchronizationContext());
            task.Start();
        }

        private void ShowEmailConfigFragment(WifiConfigModel model)
        {
            UnhookTimer();
            Activity activity = WirelessSGApp.CurrentActivity;
            if (activity is SetupView)
            {
                ((SetupView)activity).ShowEmailConfigFragment(model);
            }
        }

        /// <summary>
        /// Fills the pin view and sets the shared value so BtnNext_Click uses the code from the
        /// SMS.
        /// </summary>
        public void onSmsReceived(string message)
        {
            pinView.Value = message;
            PINListener.OtpValue = message;
        }

    }



    /// <summary>
    /// Stores the code entered in the pin view and hides the keyboard once entry is complete.
    /// </summary>
    public class PINListener : Java.Lang.Object,Pinview.IPinViewEventListener
    {
        Android.App.Activity activity;
        public PINListener(Android.App.Activity activity)
        {
            this.activity = activity;
        }
        public void OnDataEntered(Pinview p0, bool p1)
        {
            PINListener.OtpValue = p0.Value;
            hideKeyboard(activity);
        }

        /// <summary>
        /// Static, so the value is shared across fragment instances and stays after the screen is
        /// left, for the life of the process.
        /// </summary>
        public static string OtpValue
        {
            get;
            set;
        }

        public static void hideKeyboard(Android.App.Activity activity)
        {
            Android.Views.InputMethods.InputMethodManager inputMethodManager = (Android.Views.InputMethods.InputMethodManager)activity.GetSystemService(Android.Content.Context.InputMethodService);
            inputMethodManager.HideSoftInputFromWindow(activity.CurrentFocus.WindowToken, 0);
        }
    }
}
