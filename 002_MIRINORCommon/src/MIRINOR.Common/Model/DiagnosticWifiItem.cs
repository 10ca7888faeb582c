/*
 * One scanned Wi-Fi network held in DiagnosticsItem.wifi_info, with every value kept as a string
 * and printed unchanged by the report builders.
 */
namespace MIRINOR.Common.Model
{
   public class DiagnosticWifiItem
    {
        public string ssid;

        public string bssid;
        public string network_type;
        public string channel_width;
        public string frequency;
        public string operatorFriendlyName;

        public string rssi;
        public string channel_band;
        public string channel_number;

    }
}
