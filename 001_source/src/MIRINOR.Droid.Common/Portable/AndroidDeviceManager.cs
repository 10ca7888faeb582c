/*
 * Gives the device identity from Android's Secure.AndroidId setting. The key is that id's UTF-8
 * bytes in Base64, appended into a new SecureString, so the key changes only when the id does.
 */
using System;
using System.Security;
using System.Text;
using Android.App;
using MIRINOR.Common.Helpers;
using MIRINOR.Common.Portable;

namespace MIRINOR.Droid.Common.Portable
{
    public class AndroidDeviceManager : IDeviceManager
    {
        public string GetDeviceId()
        {
            return Android.Provider.Settings.Secure.GetString(Application.Context.ContentResolver, Android.Provider.Settings.Secure.AndroidId);
        }

        public SecureString GetB64Key()
        {
            SecureString key = new SecureString();
            SecureStringHelper.AppendString(key, Convert.ToBase64String(Encoding.UTF8.GetBytes(GetDeviceId())));
            return key;
        }
    }
}
