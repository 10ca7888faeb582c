/*
 * Answers connectivity queries from the ConnectivityManager's active network, fetched anew on each
 * call. It looks up a local IPv4 address from .NET's interface list.
 */
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using Android.App;
using Android.Content;
using Android.Net;
using MIRINOR.Common.Portable;

namespace MIRINOR.Droid.Common.Portable
{
    public class AndroidNetworkInfo : INetworkInfo
    {
        private NetworkInfo ActiveNetwork()
        {
            ConnectivityManager manager = (ConnectivityManager)Application.Context.GetSystemService(Context.ConnectivityService);
            return manager.ActiveNetworkInfo;
        }

        public bool HasNetworkConnection()
        {
            NetworkInfo info = ActiveNetwork();
            // A null active network means no connection and gives false.
            return info != null && info.IsConnected;
        }

        public bool IsWiFiConnected()
        {
            NetworkInfo info = ActiveNetwork();
            // A connected mobile or other non-Wi-Fi network gives false.
            return info != null && info.IsConnected && info.Type == ConnectivityType.Wifi;
        }

        public string IPV4Address()
        {
            // Returns the first non-loopback IPv4 address in enumeration order, whichever
            // interface it belongs to. IPv6 addresses are passed over.
            foreach (NetworkInterface network in NetworkInterface.GetAllNetworkInterfaces())
            {
                foreach (UnicastIPAddressInformation address in network.GetIPProperties().UnicastAddresses)
                {
                    if (address.Address.AddressFamily == AddressFamily.InterNetwork && !IPAddress.IsLoopback(address.Address))
                    {
                        return address.Address.ToString();
                    }
                }
            }
            return "";
        }
    }
}
