/*
 * Shows a long toast from any thread by running it on the current activity's UI thread with the
 * application context.
 */
using Android.App;
using Android.Widget;

namespace MIRINOR.Droid.Helper
{
    public class ToastHelper
    {
        public static void ShowMessage(string message)
        {
            WirelessSGApp.CurrentActivity.RunOnUiThread(() =>
            {
                Toast.MakeText(Application.Context, message, ToastLength.Long).Show();
            });
        }
    }
}
