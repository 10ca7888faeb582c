/*
 * Requests location permission for an activity and maps permission-result request codes back to
 * REQUEST_LOCATION and REQUEST_SMS. RequestLocationPermission checks only fine location, but it
 * asks for both coarse and fine. Its return value tells the caller whether permission was already
 * granted, whether a request was sent, or whether a rationale is being shown. The caller then
 * passes the request code from the activity's result callback to OnRequestPermissionsResult.
 */
using Android.App;
using Android.Content.PM;
using Android.Support.Design.Widget;
using Android.Support.V4.App;
using Android.Support.V4.Content;
using Android.Support.V7.App;
using Android.Views;

namespace MIRINOR.Droid.Helper
{
    public class PermissionHelper
    {
        public static readonly int REQUEST_LOCATION = 0;
        public static readonly int REQUEST_SMS = 1;
        private static string[] PERMISSIONS_SMS = { Android.Manifest.Permission.ReadSms, Android.Manifest.Permission.ReceiveSms };
        private static string[] PERMISSIONS_LOCATION = { Android.Manifest.Permission.AccessCoarseLocation, Android.Manifest.Permission.AccessFineLocation };

        public static int RequestLocationPermission(Activity act, View layout)
        {
            // A return of 1 means fine location is already granted, so no request is made.
            if (ContextCompat.CheckSelfPermission(act, Android.Manifest.Permission.AccessFineLocation) == (int)Permission.Granted)
            {
                return 1;
            }

            if (ActivityCompat.ShouldShowRequestPermissionRationale(act,
                    Android.Manifest.Permission.AccessFineLocation))
            {
                // Provide an additional rationale to the user. This would happen if the user denied the
                // request previously, but didn't check the "Don't ask again" checkbox.
                Snackbar.Make(layout, Resource.String.device_location_reason, Android.Support.Design.Widget.Snackbar.LengthIndefinite)
                        .SetAction(Android.Resource.String.Ok, (obj) =>
                        {
                            // The request runs only after the user taps OK on the indefinite
                            // snackbar. The method has already returned -1 by then.
                            ActivityCompat.RequestPermissions(act, PERMISSIONS_LOCATION, REQUEST_LOCATION);
                        })
                        .Show();
            }
            else
            {
                // Location permissions have not been granted yet. Request them directly.
                ActivityCompat.RequestPermissions(act, PERMISSIONS_LOCATION, REQUEST_LOCATION);
                // A return of 0 means the system prompt was requested. The outcome arrives later
                // through the activity's permission result callback, tagged with REQUEST_LOCATION.
                return 0;
            }
            return -1;
        }

        /// <summary>
        /// The result depends on requestCode alone. For example, a code of 1 returns REQUEST_SMS
        /// whatever grantResults holds, and any unknown code returns -1.
        /// </summary>
        public static int OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults)
        {
            if (requestCode == REQUEST_SMS)
            {
                return REQUEST_SMS;
            }

            if (requestCode == REQUEST_LOCATION)
            {
                return REQUEST_LOCATION;
            }
            return -1;
        }
    }
}
