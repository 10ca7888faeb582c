/*
 * Static pass-through to an INetworkInfo set by init; each property queries it on every read, so
 * values are current, and reading any property before init throws NullReferenceException.
 */
namespace MIRINOR.Common.Portable
{
    public static class NetInfo
    {
        public static INetworkInfo portableNetInfo = null;

        public static void init(INetworkInfo impl)
        {
            portableNetInfo = impl;
        }

        public static bool HasNetworkConnection { get { return portableNetInfo.HasNetworkConnection(); } }

        public static string IPV4Address { get { return portableNetInfo.IPV4Address(); } }

        public static bool IsWiFiConnected { get { return portableNetInfo.IsWiFiConnected(); } }
    }
}
