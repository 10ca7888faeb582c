using System.Security;

namespace MIRINOR.Common.Portable
{
    public interface IDeviceManager
    {
        /// <summary>
        /// Gets the device identifier.
        /// </summary>
        /// <returns>The device identifier.</returns>
        string GetDeviceId();
        /// <summary>
        /// Gets the base 64 key of the deviceid.
        /// </summary>
        /// <returns>The base64key.</returns>
        SecureString GetB64Key();
    }
}
