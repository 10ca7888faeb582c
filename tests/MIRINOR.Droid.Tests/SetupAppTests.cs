/*
 * Drives the Android setup app on a Device object through first start, the exit dialogs, a failed
 * Play Services provider update, an exception in a click handler, the location permission flow,
 * certificate matching and inflation of the registration screens. Each test boots the app from the
 * assembly holding SplashView. A new boot disposes the previous device but reuses the same data
 * folder, so state written in one boot, such as accepted terms, is seen by the next. Dispose ends
 * the last device and deletes the folder.
 */
using System.Security.Cryptography.X509Certificates;
using Android.App;
using Android.Widget;
using AndroidDevice;
using Microsoft.AppCenter.Crashes;
using MIRINOR.Common.Enums;
using MIRINOR.Common.Model;
using MIRINOR.Common.Portable.Cert;
using MIRINOR.Droid.Helper;
using MIRINOR.Droid.Views;
using Xunit;

namespace MIRINOR.Droid.Tests
{
    // The Wireless@SG app (001_source) on the stand-in device, driven as its user drives it.
    public class SetupAppTests : IDisposable
    {
        /// <summary>
        /// One data folder per test instance, shared by every boot within that test.
        /// </summary>
        private readonly string data = Directory.CreateTempSubdirectory("droid").FullName;
        private Device device;

        private Device Boot(PlayServicesMode playServices = PlayServicesMode.Ok)
        {
            // Only one device runs at a time, so the old one is disposed before a new boot.
            device?.Dispose();
            device = new Device(data) { PlayServices = playServices };
            return device.Boot(typeof(SplashView).Assembly);
        }

        public void Dispose()
        {
            device?.Dispose();
            Directory.Delete(data, true);
        }

        [Fact]
        public void FirstStartShowsTheTermsThenWelcome_LaterStartsOpenWelcome()
        {
            var d = Boot();
            Assert.IsType<SetupView>(d.CurrentActivity);
            Assert.Contains("WebView #termswebview url=file:///android_asset/termsofuse.html \"", d.Screen());
            // A second boot without accepting still shows the terms. Accepting moves on to the
            // welcome screen.
            d = Boot();
            Assert.Contains("termswebview", d.Screen());
            d.Tap("acceptbtn");
            Assert.NotNull(d.View("setup_welcome_btn_next"));

            // Once the terms are accepted, later boots open directly on the welcome screen.
            d = Boot();
            Assert.NotNull(d.View("setup_welcome_btn_now"));
            Assert.DoesNotContain("termswebview", d.Screen());
        }

        [Fact]
        public void ExitDialogs_ExitClosesTheApp_CancelStays()
        {
            var d = Boot();
            // Back on the terms screen asks for exit confirmation. Cancel closes the dialog and
            // leaves the app where it was.
            d.Back();
            Assert.Equal("Confirm Exit", d.Dialog.Title);
            Assert.Equal(new[] { "Exit", "Cancel" }, d.Dialog.Buttons);
            d.PressButton("Cancel");
            Assert.Null(d.Dialog);
            d.Tap("acceptbtn");

            // The welcome screen's exit button asks the same question: Cancel keeps the app
            // running and Exit ends it.
            d.Tap("setup_welcome_btn_now");
            d.PressButton("Cancel");
            Assert.True(d.Running);
            d.Tap("setup_welcome_btn_now");
            Assert.Equal("Please confirm if you would like to exit the application.", d.Dialog.Message);
            d.PressButton("Exit");
            Assert.False(d.Running);
        }

        [Fact]
        public void ProviderInstallFailure_ResolvableOffersRetry_ElseTheAppEnds()
        {
            // With a resolvable failure the app offers Retry, which fails again here and offers
            // Retry once more. Cancel leads to a final notice, and OK ends the app. An
            // unresolvable failure goes straight to that notice.
            var d = Boot(PlayServicesMode.Resolvable);
            Assert.Equal(new[] { "Retry", "Cancel" }, d.Dialog.Buttons);
            d.PressButton("Retry");
            Assert.Equal(new[] { "Retry", "Cancel" }, d.Dialog.Buttons);
            d.PressButton("Cancel");
            Assert.Contains("cannot be updated", d.Dialog.Message);
            d.PressButton("OK");
            Assert.False(d.Running);

            d = Boot(PlayServicesMode.Fail);
            Assert.Contains("cannot be updated", d.Dialog.Message);
            d.PressButton("OK");
            Assert.False(d.Running);
            // Ending the app this way records no crash.
            Assert.Null(d.Crash);
        }

        [Fact]
        public void ExceptionInAClick_ReachesErrorManager_AndTheAppGoesOn()
        {
            var d = Boot();
            var error = new InvalidOperationException("click failed");
            // The handler is added through Run, so the view is changed on the device's own thread.
            d.Run(() => ((Button)d.View("acceptbtn")).Click += (s, e) => throw error);
            d.Tap("acceptbtn");
            Assert.Contains(Crashes.Errors, r => r.Error == error);
            Assert.True(d.Running);
            Assert.NotNull(d.View("setup_welcome_btn_next"));
        }

        [Fact]
        public void LocationPermission_AsksThenGivesTheRationaleThenIsGranted()
        {
            var d = Boot();
            var setup = d.CurrentActivity;
            var layout = d.View("setup_layout");
            // Runs each permission request on the device's thread and returns its result code. The
            // assertions below show 0 when it asks, -1 when it shows the rationale and 1 when
            // permission is already granted.
            int Request(Activity act) => d.Run(() => PermissionHelper.RequestLocationPermission(act, layout));

            // Not granted yet: the splash asks, and its result handler runs the start again.
            Assert.Equal(0, d.Run(() => Request(d.Start(typeof(SplashView)))));
            // Waits until the restart from the result handler finishes. Denying then leaves a new
            // SetupView in place of the one shown before.
            d.WaitIdle();
            var restarted = d.CurrentActivity;
            d.PressButton("Deny");
            Assert.IsType<SetupView>(d.CurrentActivity);
            Assert.NotSame(restarted, d.CurrentActivity);

            // After the denial, the request shows the rationale snackbar. OK on it brings up the
            // system prompt, and Allow grants, so the next request reports granted.
            Assert.Equal(-1, Request(setup));
            Assert.Equal("Location access is needed to set up Wireless@SG on this device.", d.Snackbar.Message);
            d.PressButton("OK");
            d.PressButton("Allow");
            Assert.Equal(1, Request(setup));
            // VerifyPermissions needs every result granted; a single denial makes it false.
            Assert.True(PermissionUtil.VerifyPermissions(new[] { Android.Content.PM.Permission.Granted }));
            Assert.False(PermissionUtil.VerifyPermissions(new[] { Android.Content.PM.Permission.Granted, Android.Content.PM.Permission.Denied }));
        }

        [Fact]
        public void CompareCert_AcceptsTheEntrustRootForM1_NotForSimba()
        {
            Boot();
            // The root certificate comes from the system CA bundle. CompareCert accepts it for one
            // provider and rejects it for another, so the match depends on the provider passed in.
            var entrust = X509CertificateLoader.LoadCertificateFromFile("/usr/share/ca-certificates/mozilla/Entrust_Root_Certification_Authority_-_G2.crt");
            Assert.True(CertificateHelper.CompareCert(entrust, TelcoEnum.M1));
            Assert.False(CertificateHelper.CompareCert(entrust, TelcoEnum.SIMBA));
        }

        [Fact]
        public void RegistrationOtpAndEmailScreens_InflateWithTheirViews()
        {
            var d = Boot();
            var setup = (SetupView)d.CurrentActivity;
            // The error count is taken before any screen is shown, so the final check proves that
            // showing them recorded no new errors.
            var errors = Crashes.Errors.Count;
            // Shows a screen on the device's thread and waits until idle before looking up the
            // ids.
            void Shows(Action show, params string[] ids)
            {
                d.Run(show);
                d.WaitIdle();
                Assert.All(ids, id => d.View(id));
            }

            // The date-of-birth provider screen is checked with its full set of views; the later
            // screens list a few key views each.
            Shows(setup.ShowProviderFragmentWithDOB, "providerlayout", "selectprovidertxt", "m1btn", "myrepublicbtn", "singtelbtn", "starhubbtn",
                "calendarImage", "nriclbl", "nrictxt", "nricerror", "mobilelbl", "mobiletxt", "mobileerror", "confirmmobilelbl", "confirmmobiletxt",
                "confirmmobileerror", "toctxt", "chktc", "cancelbtn", "nextbtn", "termspanel");
            Shows(setup.ShowProviderFragment, "nrictxt", "mobiletxt", "confirmmobiletxt", "chktc", "nextbtn");
            Shows(() => setup.ShowOTPFragment(new UserRegistrationModel { mobile = "91234567" }),
                "pinView", "OTPText", "btnNextOTP", "btnCancelOTP", "resendbtn", "resendBtn2");
            Shows(() => setup.ShowEmailConfigFragment(new WifiConfigModel()),
                "authenticationemail", "authenticationpass", "btnSendEmail", "btnCancelEmail", "btnRestartEmail", "emailbtnLayout", "emailcontinueLayout");
            Assert.Equal(errors, Crashes.Errors.Count);
            Assert.True(d.Running);
        }
    }
}
