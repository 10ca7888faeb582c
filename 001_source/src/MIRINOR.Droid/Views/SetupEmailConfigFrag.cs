/*
 * Takes an email address and a passphrase and uses the passphrase to encrypt the Wi-Fi credentials
 * from the WifiConfigModel given to the constructor. The result goes out either by a direct send
 * or through a mail app on the device. BtnNext_Click checks the input on the UI thread and runs
 * encryption and sending in a background task. A continuation on the UI context then picks one of
 * three outcomes from the shared locals sent and emailInt. PrepareEmail writes the encrypted text
 * to a file in app storage and builds a send intent with that file attached.
 */
using System;

using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using MIRINOR.Common.Helpers;
using MIRINOR.Common.MailService;
using MIRINOR.Common.Model;
using MIRINOR.Common.Portable;
using MIRINOR.Droid.Common.Helper;
using MIRINOR.Droid.Helper;
using System.IO;
using Android.Content;
using Android.Text;
using Android.App;
using Android.Text.Method;
using Microsoft.AppCenter.Crashes;
using System.Threading.Tasks;
using Android.Support.V4.Content;

namespace MIRINOR.Droid.Views
{
    public class SetupEmailConfigFrag : Android.Support.V4.App.Fragment
    {
        WifiConfigModel config;
        EditText emailtxt;
        EditText passtxt;
        Button btnNext;
        Button btnCancel;
        Button btnRestart;
        LinearLayout btnLayout;
        LinearLayout continueLayout;
        ProgressDialog progress;

        // The system re-creates a restored fragment through its parameterless constructor.
        public SetupEmailConfigFrag()
        {
        }

        /// <summary>
        /// Supplies the userid and password that BtnNext_Click encrypts.
        /// </summary>
        public SetupEmailConfigFrag(WifiConfigModel model)
        {
            this.config = model;
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);
            // Inflated without a parent. The returned view becomes the fragment's root.
            View v = inflater.Inflate(Resource.Layout.view_registration, null);
            emailtxt = v.FindViewById<EditText>(Resource.Id.authenticationemail);
            passtxt = v.FindViewById<EditText>(Resource.Id.authenticationpass);
            // Masks the passphrase characters as they are typed.
            passtxt.TransformationMethod = PasswordTransformationMethod.Instance;
            btnNext = v.FindViewById<Button>(Resource.Id.btnSendEmail);
            btnNext.Click += BtnNext_Click;
            btnCancel = v.FindViewById<Button>(Resource.Id.btnCancelEmail);
            btnCancel.Click += BtnCancel_Click;
            btnRestart = v.FindViewById<Button>(Resource.Id.btnRestartEmail);
            btnRestart.Click += BtnRestart_Click;
            btnLayout = v.FindViewById<LinearLayout>(Resource.Id.emailbtnLayout);
            continueLayout = v.FindViewById<LinearLayout>(Resource.Id.emailcontinueLayout);
            return v;
        }

        /// <summary>
        /// Both navigation buttons act only when the current activity is a SetupView. Otherwise the
        /// click does nothing.
        /// </summary>
        private void BtnRestart_Click(object sender, EventArgs e)
        {
            Activity activity = WirelessSGApp.CurrentActivity;
            if (activity is SetupView)
            {
                ((SetupView)activity).ShowProviderFragmentWithDOB();
            }
        }

        private void BtnCancel_Click(object sender, EventArgs e)
        {
            Activity activity = WirelessSGApp.CurrentActivity;
            if (activity is SetupView)
            {
                ((SetupView)activity).ShowWelcomeFragment();
            }
        }


        private void BtnNext_Click(object sender, EventArgs e)
        {
            string email = emailtxt.Text.Trim();
            // Kept as a char array so the background task can overwrite it with '\0' once
            // encryption has used it.
            char[] pass = passtxt.Text.Trim().ToCharArray();
            // Only one email check runs: the government-address format when
            // validateGovEmailAddress is set, otherwise a general email check.
            if(WirelessSGConfig.validateGovEmailAddress)
            {
                if (!Validator.validateGovEmail(email))
                {
                    ToastHelper.ShowMessage("The email is not an approved email address format.");
                    return;
                }

            }
            else
            { 
            if (!Validator.isEmailValid(email))
            {
                ToastHelper.ShowMessage("Please enter a valid e-mail address");
                return;
            }
            }
            // The checks run in this order: email, passphrase, network. The first failure shows a
            // toast and returns before any dialog or task starts.
            if (!Validator.validatePassPhrase(new string(pass)))
            {
                ToastHelper.ShowMessage("The passphrase does not meet the requirements. It should be 8 characters containing at least one number and one letter");
                return;
            }
            if (!NetInfo.HasNetworkConnection)
            {
                ToastHelper.ShowMessage("Please ensure that you have an internet connection.");
                return;
            }
            // The progress dialog is built once and reused on later attempts. The user cannot
            // cancel it, so only the continuation closes it.
            if (progress == null)
            {
                progress = new ProgressDialog(Context);
                progress.SetTitle("Processing");
                progress.SetMessage("Please wait as we get the email ready.");
                progress.SetCancelable(false);
            }
            progress.Show();
            Intent emailInt = null;
            RemoteWifiConfig remote = null;
            // The background task writes these three locals and the continuation reads them. The
            // continuation runs only after the task has finished.
            bool sent = false;
             // Created cold: nothing runs until task.Start below, which comes after the
             // continuation is attached.
             Task task = new Task(() =>
            {
                try
                {
                    remote = new RemoteWifiConfig();
                    remote.username = config.userid;
                    remote.password = config.password;
                    string enc = SecurityHelper.Instance.EncryptWifiConfig(remote, pass);
                    // Clears the passphrase copy right after encryption.
                    for (int i = 0; i < pass.Length; i++)
                    {
                        pass[i] = '\0';
                    }
                    // When UseInternalEmail is set, a direct send is tried first. A failed send
                    // leaves sent false.
                    if (WirelessSGConfig.UseInternalEmail)
                    {
                        sent = EmailSender.SendEmail(email, enc);
                    }
                    if(!sent)
                    {
                        // A mail intent is prepared as a fallback when direct sending is enabled
                        // or an external client is allowed. Example: with both flags false,
                        // nothing is sent and emailInt stays null, so the user sees the network
                        // toast.
                        if(WirelessSGConfig.UseInternalEmail ||WirelessSGConfig.UseOptionalExternalEmail)
                        {
                            emailInt = PrepareEmail(email, enc);
                        }
                    }

                    
                }
                catch (Exception exp)
                {
                    // Any failure, including one during encryption, is reported and counts as not
                    // sent. emailInt keeps whatever value it had reached.
                    AppCenterHelper.addException(exp);
                    sent = false;
                }
            });
            // FromCurrentSynchronizationContext captures the UI context of the click handler, so
            // dismissing the dialog and handling the result happen there.
            task.ContinueWith((t) =>
            {
                progress.Dismiss();
                // If the fragment no longer has an activity, the outcome is dropped without a
                // message.
                Activity?.RunOnUiThread(() =>
                {
                    // Three outcomes: if sent, a confirmation appears and the app closes on Ok. If
                    // there is no intent, a retry toast appears. Otherwise the mail chooser opens
                    // with the prepared intent.
                    if (sent)
                    {
                        //show confirmation dialog that an email has been sent.
                        AlertDialog.Builder alert = new AlertDialog.Builder(Context);
                        alert.SetTitle("Wireless@SG");
                        alert.SetMessage(Html.FromHtml("Your WirelessSGx Connection profile has been sent to <b>" + email + "</b> successfully. The app will now close."));
                        alert.SetPositiveButton("Ok", (senderAlert, args) =>
                        {
                            handleClose();
                        });
                        //run the alert in UI thread to display in the screen
                        AlertDialog dialog = alert.Create();
                        // Not cancelable, so the only way out is Ok, which calls handleClose.
                        dialog.SetCancelable(false);
                        dialog.Show();
                    }
                    else if(emailInt == null)
                    {
                        ToastHelper.ShowMessage("Sorry we could not send the email directly. Please check the network connection and try again.");
                    }
                    else
                    {
                        try
                        {
                            if (emailInt != null)
                            {
                                // The chooser lets the user pick which mail app sends the message.
                                StartActivity(Intent.CreateChooser(emailInt, "Send mail..."));
                            }
                            else
                            {
                                ToastHelper.ShowMessage("Sorry we could not launch the mail client");
                            }
                        }
                        catch (Exception exp)
                        {
                            AppCenterHelper.addException(exp);
                            ToastHelper.ShowMessage("Sorry we could not launch the mail client");
                        }
                    }
                });
            }, TaskScheduler.FromCurrentSynchronizationContext());
            task.Start();
        }

        /// <summary>
        /// Closes the setup activity, reached through the current activity, which is expected to be
        /// a SetupView here.
        /// </summary>
        private void handleClose()
        {
                SetupView setupView = WirelessSGApp.CurrentActivity as SetupView;
                setupView.CloseActivity();
        }

        /// <summary>
        /// Returns a send intent addressed to email. The encrypted text is attached as
        /// configuration.txt when a content URI can be made. Returns null if writing the file
        /// throws, because that happens before the intent is created.
        /// </summary>
        public Intent PrepareEmail(string email, string enc)
        {
            Intent emailInt = null;
            try
            {
                // The file goes in a content subfolder of the app's private files directory, which
                // is created on first use.
                string filepath = System.IO.Path.Combine(WirelessSGApp.CurrentActivity.FilesDir.AbsolutePath, "content");
                if (!Directory.Exists(filepath))
                {
                    Directory.CreateDirectory(filepath);
                }

                string path = System.IO.Path.Combine(filepath, "configuration.txt");
                // Any earlier configuration file is removed so only the newest encrypted text is
                // attached.
                if (File.Exists(path))
                {
                    File.Delete(path);
                }
                File.WriteAllText(path, enc);

                Java.IO.File file = new Java.IO.File(path);
                Android.Net.Uri uri = null;
                try
                {
                    // The authority is the package name plus ".fileprovider". If the provider
                    // rejects the file, the intent is still built, just without an attachment.
                    uri = FileProvider.GetUriForFile(WirelessSGApp.CurrentActivity, Context.PackageName + ".fileprovider", file);
                }
                catch(Exception exp)
                {
                    Crashes.TrackError(exp);
                    uri = null;
                }
                emailInt = new Intent(Intent.ActionSend);
                // Lets the receiving mail app read the attached content URI.
                emailInt.SetFlags(ActivityFlags.GrantReadUriPermission);
                emailInt.PutExtra(Intent.ExtraEmail, new String[] { email });
                emailInt.PutExtra(Intent.ExtraSubject, "Wireless@SG Configuration");
                if (uri != null)
                {
                    emailInt.PutExtra(Intent.ExtraStream, uri);
                   
                    Context.GrantUriPermission(Context.PackageName, uri, Android.Content.ActivityFlags.GrantReadUriPermission);
                }
                // The rfc822 type limits the chooser to apps that handle email messages.
                emailInt.SetType("message/rfc822");
                
            }
            catch (Exception exp)
            {
                Crashes.TrackError(exp);
            }
            return emailInt;
        }
    }
}
