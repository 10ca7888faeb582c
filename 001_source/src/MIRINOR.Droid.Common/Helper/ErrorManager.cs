/*
 * Forwards unhandled exceptions, from the .NET domain and from the Android runtime, to
 * AppCenterHelper.addException. The first overload casts ExceptionObject to Exception.
 */
using System;
using Android.Runtime;
using MIRINOR.Common.Helpers;

namespace MIRINOR.Droid.Common.Helper
{
    public class ErrorManager
    {
        public static void unhandledError(object sender, UnhandledExceptionEventArgs e)
        {
            AppCenterHelper.addException((Exception)e.ExceptionObject);
        }

        public static void unhandledError(object sender, RaiseThrowableEventArgs e)
        {
            AppCenterHelper.addException(e.Exception);
        }
    }
}
