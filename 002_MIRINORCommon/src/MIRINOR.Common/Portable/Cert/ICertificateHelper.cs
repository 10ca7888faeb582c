namespace MIRINOR.Common.Portable.Cert
{
    public interface ICertificateHelper
    {
        /// <summary>
        /// Gets the bundled certificate.
        /// </summary>
        /// <returns>The bundled certificate.</returns>
        /// <param name="certificateName">Certificate name.</param>
        string GetBundledCertificate(string certificateName);
    }
}
