/*
 * Drives the app on a Device booted from the views' assembly, from registration through OTP
 * checking to the e-mailed profile, and checks screens, toasts, dialogs and what the AmsServer
 * recorded. Each test gets its own temp data directory, server and device, already past the
 * "acceptbtn" tap. AmsHelperBase.AmsUrl, WirelessSGConfig.OtpResendWaitTime and EmailSender.Port
 * are static, so tests that change them rely on Dispose to put them back. ReachOtp leaves the
 * device on the OTP screen, and EnterOtp submits a code there.
 */
using Android.Widget;
using AndroidDevice;
using Com.Goodiebag.Pinview;
using MIRINOR.Common.AMS;
using MIRINOR.Common.Enums;
using MIRINOR.Common.Helpers;
using MIRINOR.Common.MailService;
using MIRINOR.Common.Model;
using MIRINOR.Common.Tests;
using MIRINOR.Droid.Views;
using MIRINOR.Stubs.Servers;
using Xunit;

namespace MIRINOR.Droid.Tests
{
    // A new user's way from the Welcome screen to the e-mailed profile, against the stand-in account server.
    public class SetupFlowTests : IDisposable
    {
        private readonly string data = Directory.CreateTempSubdirectory("droid").FullName;
        private readonly AmsServer ams = new AmsServer();
        private readonly Device d;

        public SetupFlowTests()
        {
            // Set before Boot so that any request the app makes from start-up goes to this test's
            // server.
            AmsHelperBase.AmsUrl = ams.Url;
            d = new Device(data).Boot(typeof(SplashView).Assembly);
            d.Tap("acceptbtn");
        }

        public void Dispose()
        {
            d.Dispose();
            ams.Dispose();
            // These settings are static and outlive this instance, so they are reset here for the
            // next test.
            AmsHelperBase.AmsUrl = null;
            WirelessSGConfig.OtpResendWaitTime = 30;
            EmailSender.Port = 25;
            Directory.Delete(data, true);
        }

        /// <summary>
        /// Reads the view inside d.Run, as the Pinview reads below also do, rather than touching it
        /// directly.
        /// </summary>
        private string Text(string id) => d.Run(() => ((TextView)d.View(id)).Text);
        /// <summary>
        /// Null if no toast has been shown yet.
        /// </summary>
        private string LastToast => d.Toasts.LastOrDefault();

        /// <summary>
        /// The date picked here shows as "17 May 1990" and keys the account as "17051990". The last
        /// tap toggles the terms box, so calling this again unticks it.
        /// </summary>
        private void FillRegistration(string mobile, string confirm = null)
        {
            d.Tap("nrictxt");
            d.PickDate(1990, 5, 17);
            d.Type("mobiletxt", mobile);
            d.Type("confirmmobiletxt", confirm ?? mobile);
            d.Tap("chktc");
        }

        private void ReachOtp(string mobile)
        {
            d.Tap("setup_welcome_btn_next");
            FillRegistration(mobile);
            d.Tap("nextbtn");
            // Confirms the OTP screen was reached and names the number.
            Assert.Contains(mobile, Text("OTPText"));
        }

        private void EnterOtp(string otp)
        {
            d.Type("pinView", otp);
            d.Tap("btnNextOTP");
        }

        [Fact]
        public void RegistrationByDateOfBirth_OperatorsThenANewAndAnExistingAccount()
        {
            d.Tap("setup_welcome_btn_next");
            // M1's terms link shows before any operator is tapped.
            Assert.Contains(AmsHelper.Instance.GetOperatorTermsUrl(TelcoEnum.M1), d.Screen());
            Assert.False(d.View("nextbtn").Enabled);
            foreach (var (button, logo, telco) in new[] { ("singtelbtn", "singteltransglow", TelcoEnum.Singtel), ("starhubbtn", "starhubsmallglow", TelcoEnum.StarHub),
                ("myrepublicbtn", "myrepublicgloww", TelcoEnum.MyRepublic), ("m1btn", "m1bigwithglow", TelcoEnum.M1) })
            {
                d.Tap(button);
                Assert.Contains("drawable=" + logo, d.Screen());
                Assert.Contains(AmsHelper.Instance.GetOperatorTermsUrl(telco), d.Screen());
            }
            // After m1btn is tapped last, Singtel's button is back to its unhighlighted drawable.
            Assert.Contains("drawable=singtelnoglow", d.Screen());

            FillRegistration("91234567");
            Assert.Equal("17 May 1990", Text("nrictxt"));
            Assert.True(d.View("nextbtn").Enabled);
            d.Tap("nextbtn");
            Assert.Contains("+65 91234567", Text("OTPText"));
            // Accounts are looked up by the date as DDMMYYYY plus the mobile.
            var account = ams.Find("17051990", "91234567");
            Assert.NotNull(account);

            d.Tap("btnCancelOTP");
            // The trailing space still matches the confirmation, and the server reuses the same
            // account but sends a second SMS.
            FillRegistration("91234567 ", "91234567");
            d.Tap("nextbtn");
            Assert.Contains("+65 91234567", Text("OTPText"));
            Assert.Same(account, ams.Find("17051990", "91234567"));
            Assert.Equal(new[] { "91234567", "91234567" }, ams.SentSms.Select(s => s.To));
        }

        [Fact]
        public void RegistrationMessages_EmptyDate_MismatchedMobiles_Offline_ServerError()
        {
            d.Tap("setup_welcome_btn_next");
            d.Type("mobiletxt", "91234567");
            d.Tap("chktc");
            d.Tap("nextbtn");
            // The date was never picked, so the dialog catches it before the mobiles are compared.
            Assert.Equal("Please enter a valid date of birth.", d.Dialog.Message);
            d.PressButton("Ok");

            FillRegistration("91234567", "91234568");
            // FillRegistration unticked the box that was ticked at the start, so it is ticked
            // again here.
            d.Tap("chktc");
            d.Tap("nextbtn");
            Assert.Equal(AmsStatusCode.STR_MOBILES_DONT_MATCH, LastToast);

            d.Type("confirmmobiletxt", "91234567");
            d.Online = false;
            d.Tap("nextbtn");
            Assert.Equal(AmsStatusCode.STR_NO_NETWORK, LastToast);

            d.Online = true;
            // Nothing listens on a fresh free port, so the request fails and the toast ends in
            // empty parentheses.
            AmsHelperBase.AmsUrl = "http://127.0.0.1:" + StubHttpServer.FreePort() + "/";
            d.Tap("nextbtn");
            Assert.Equal("An error has occurred. " + AmsStatusCode.STR_NO_NETWORK + " ()", LastToast);
            // The failure keeps the user on the registration screen.
            Assert.NotNull(d.View("nextbtn"));
        }

        [Fact]
        public void RegistrationByNric_ChecksTheNricOnLeavingTheFieldThenRegisters()
        {
            d.Run(((SetupView)d.CurrentActivity).ShowProviderFragment);
            d.WaitIdle();
            d.Type("nrictxt", "S1234567A");
            // Typing in the mobile field leaves the NRIC field, which triggers the check that
            // flags S1234567A.
            d.Type("mobiletxt", " 87654321 ");
            Assert.Equal(Android.Views.ViewStates.Visible, d.View("nricerror").Visibility);
            d.Type("nrictxt", "S1234567D");
            d.Type("confirmmobiletxt", "87654321");
            Assert.NotEqual(Android.Views.ViewStates.Visible, d.View("nricerror").Visibility);
            Assert.NotEqual(Android.Views.ViewStates.Visible, d.View("mobileerror").Visibility);
            // Lower case and surrounding spaces are accepted, and the account is stored under
            // "S1234567D".
            d.Type("nrictxt", " s1234567d ");
            d.Tap("chktc");
            d.Tap("nextbtn");
            Assert.Contains("+65 87654321", Text("OTPText"));
            Assert.NotNull(ams.Find("S1234567D", "87654321"));
        }

        [Fact]
        public void Otp_ShortWrongResendRightAndTheFifthTry()
        {
            // One second, so the resend button is ready after the 2.5-second wait.
            WirelessSGConfig.OtpResendWaitTime = 1;
            ReachOtp("91234567");
            var otp = ams.LastOtp("91234567");
            EnterOtp("123");
            Assert.Equal(AmsStatusCode.STR_OTP_SIX_DIGITS, LastToast);
            // Picks a six-digit code that is sure to differ from the real one.
            EnterOtp(otp == "000000" ? "000001" : "000000");
            Assert.Equal(AmsStatusCode.STR_OTP_INVALID, LastToast);

            d.Wait(2.5);
            Assert.Equal("Resend OTP", Text("resendBtn2"));
            d.Tap("resendBtn2");
            Assert.Equal(2, ams.SentSms.Count);
            EnterOtp(ams.LastOtp("91234567"));
            Assert.NotNull(d.View("authenticationemail"));

            d.Tap("btnRestartEmail");
            FillRegistration("98765432");
            d.Tap("nextbtn");
            // Five wrong codes are refused as invalid. The sixth try is refused for too many tries
            // even though it is the right code.
            for (var i = 0; i < 5; i++) EnterOtp("000000" == ams.LastOtp("98765432") ? "000001" : "000000");
            Assert.Equal(AmsStatusCode.STR_OTP_INVALID, LastToast);
            EnterOtp(ams.LastOtp("98765432"));
            Assert.Equal(AmsStatusCode.STR_EXCEED_MAX_TRIES, LastToast);
            Assert.NotNull(d.View("nextbtn"));
        }

        [Fact]
        public void OtpFromSms_OnlyFromTheOperatorsNumbers()
        {
            // Both permissions are needed before the app can pick the OTP out of incoming SMS.
            d.Grant("RECEIVE_SMS");
            d.Grant("READ_SMS");
            ReachOtp("91234567");
            var sms = ams.SentSms.Last();
            // Same text but from an unknown number, so the pin stays empty.
            d.ReceiveSms("+6591112222", sms.Text);
            Assert.Equal("", d.Run(() => ((Pinview)d.View("pinView")).Value));
            d.ReceiveSms(sms.From, sms.Text);
            Assert.Equal(ams.LastOtp("91234567"), d.Run(() => ((Pinview)d.View("pinView")).Value));
            d.Tap("btnNextOTP");
            Assert.NotNull(d.View("authenticationemail"));
            // Backing out and choosing Exit must close the app and unregister its SMS receiver.
            d.Back();
            d.PressButton("Exit");
            Assert.False(d.Running);
            Assert.DoesNotContain(d.Log, l => l.Contains("leaked IntentReceiver"));
        }

        [Fact]
        public void EmailedProfile_RulesThenSentAndOpenedWithThePassphrase()
        {
            ReachOtp("91234567");
            EnterOtp(ams.LastOtp("91234567"));
            d.Type("authenticationemail", "tan@gmail.com");
            d.Type("authenticationpass", "abcd1234");
            d.Tap("btnSendEmail");
            // A gmail address is rejected. The next passphrase has no digit and is rejected too.
            Assert.Equal("The email is not an approved email address format.", LastToast);
            d.Type("authenticationemail", "tan@tech.gov.sg");
            d.Type("authenticationpass", "abcdefgh");
            d.Tap("btnSendEmail");
            Assert.StartsWith("The passphrase does not meet the requirements.", LastToast);

            d.Type("authenticationpass", "abcd1234");
            // With nothing listening on this port, the app shows a "Send mail..." dialog naming
            // the attachment file instead.
            EmailSender.Port = StubHttpServer.FreePort();
            d.Tap("btnSendEmail");
            Assert.Equal("Send mail...", d.Dialog.Title);
            Assert.Contains("EMAIL=tan@tech.gov.sg", d.Dialog.Message);
            Assert.EndsWith("/configuration.txt", d.Dialog.Message);
            // The attachment under the data directory holds the account password, encrypted with
            // the passphrase.
            var attached = File.ReadAllText(Path.Combine(data, "files", "content", "configuration.txt"));
            Assert.Equal(ams.Find("17051990", "91234567").Password, SecurityHelper.Instance.DecryptWifiConfig(attached, "abcd1234").password);
            d.PressButton("Cancel");

            using var smtp = new SmtpServer();
            EmailSender.Port = smtp.Port;
            d.Tap("btnSendEmail");
            // On failure, the message dumps the screen and log to show where sending stopped.
            Assert.True(d.Dialog?.Message?.Contains("tan@tech.gov.sg") == true, d.Screen() + string.Join("\n", d.Log));
            d.PressButton("Ok");
            // Pressing Ok after a successful send closes the app.
            Assert.False(d.Running);
            var config = SecurityHelper.Instance.DecryptWifiConfig(smtp.Attachments("configuration.txt").Single(), "abcd1234");
            var account = ams.Find("17051990", "91234567");
            Assert.Equal(account.UserId, config.username);
            Assert.Equal(account.Password, config.password);
        }
    }
}
