/*
 * Sets process-wide behavior at startup. Unhandled managed and Android exceptions are routed to
 * ErrorManager, en-GB becomes the default culture for threads, and a server certificate callback
 * accepts only certificates with no policy errors. The setup fragments reach SetupView through the
 * static CurrentActivity. Init starts App Center analytics and crash reporting and registers
 * portable natives. OnCreate does not call it, so it must be called separately.
 */
using Android.App;
using Android.Runtime;
using Microsoft.AppCenter;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using System;
using System.Globalization;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using MIRINOR.Droid.Common.Helper;
using MIRINOR.Droid.Views;

namespace MIRINOR.Droid
{

    [Application(Debuggable = false, ManageSpaceActivity = typeof(SplashView))]
    class WirelessSGApp : Application
    {

        public static WirelessSGApp Instance { get; private set; }
        public static Activity CurrentActivity { get; set; }
        public WirelessSGApp(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {

        }

        public override void OnCreate()
        {
            base.OnCreate();
            Instance = this;
            AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
            AndroidEnvironment.UnhandledExceptionRaiser += AndroidEnvironment_UnhandledExceptionRaiser;
            // Threads without an explicit culture format dates and numbers the en-GB way, for
            // example day before month.
            CultureInfo.DefaultThreadCurrentCulture = CultureInfo.CreateSpecificCulture("en-GB");
            System.Net.ServicePointManager.ServerCertificateValidationCallback += (o, certificate, chain, errors) => errors == SslPolicyErrors.None;
        }

        public static void OnActivity()
        {
           
        }

        public void Init()
        {
            AppCenter.Start("<appcenter-app-secret>",
                  typeof(Analytics), typeof(Crashes));
           RegisterPortableNatives.Init("Wireless@SG", WirelessSGConfig.initPref);
        }

        private void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            ErrorManager.unhandledError(sender, e);
        }

        private void AndroidEnvironment_UnhandledExceptionRaiser(object sender, RaiseThrowableEventArgs e)
        {
            ErrorManager.unhandledError(sender, e);
            // Marks the Android exception as handled once it has been reported.
            e.Handled = true;
        }
    }
}
