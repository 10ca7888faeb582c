using Android.Content.PM;

namespace MIRINOR.Droid.Helper
{
    public abstract class PermissionUtil
    {
        /// <summary>
        /// An empty result array counts as not granted. Otherwise, every entry must be Granted for
        /// this to return true.
        /// </summary>
        public static bool VerifyPermissions(Permission[] grantResults)
        {
            // At least one result must be checked.
            if (grantResults.Length < 1)
            {
                return false;
            }

            // Verify that each required permission has been granted, otherwise return false.
            foreach (Permission result in grantResults)
            {
                if (result != Permission.Granted)
                {
                    return false;
                }
            }
            return true;
        }
    }
}
