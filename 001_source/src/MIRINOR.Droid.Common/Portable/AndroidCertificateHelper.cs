/*
 * Returns a certificate bundled in the app's assets as text, read whole from the asset named
 * certificateName. A missing asset makes Assets.Open throw.
 */
using System.IO;
using Android.App;
using MIRINOR.Common.Portable.Cert;

namespace MIRINOR.Droid.Common.Portable
{
    public class AndroidCertificateHelper : ICertificateHelper
    {
        public string GetBundledCertificate(string certificateName)
        {
            using (StreamReader reader = new StreamReader(Application.Context.Assets.Open(certificateName)))
            {
                return reader.ReadToEnd();
            }
        }
    }
}
