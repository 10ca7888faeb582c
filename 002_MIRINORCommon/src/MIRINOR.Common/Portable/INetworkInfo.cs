namespace MIRINOR.Common.Portable
{
    public interface INetworkInfo
    {
        /// <summary>
        /// Determines whether this instance has network connection.
        /// </summary>
        /// <returns><c>true</c> if this instance has network connection; otherwise, <c>false</c>.</returns>
        bool HasNetworkConnection();
        /// <summary>
        /// IPs the v4 address.
        /// </summary>
        /// <returns>The v4 address.</returns>
        string IPV4Address();

        bool IsWiFiConnected();
    }
}
