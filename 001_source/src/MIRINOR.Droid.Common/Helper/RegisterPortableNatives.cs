/*
 * Hands the Android settings, network, device and certificate implementations to the shared
 * portable helpers. With initPref true, the preferences file named appName is cleared before
 * PreferenceHelper gets it.
 */
using MIRINOR.Common.Portable;
using MIRINOR.Common.Portable.Cert;
using MIRINOR.Droid.Common.Portable;

namespace MIRINOR.Droid.Common.Helper
{
    public class RegisterPortableNatives
    {
        public static void Init(string appName, bool initPref)
        {
            AndroidSettings settings = new AndroidSettings(appName);
            if (initPref)
            {
                settings.Clear();
            }
            PreferenceHelper.init(settings);
            NetInfo.init(new AndroidNetworkInfo());
            DeviceManager.Init(new AndroidDeviceManager());
            CertificateHelper.Init(new AndroidCertificateHelper());
        }
    }
}
