/*
 * Collects network and device diagnostics as strings and renders them as labelled text. GetSetting
 * formats a single "tag : value" line and returns "" for an empty value, so a section whose values
 * are all empty collapses to "" and is left out. GetInfoDict and GetInfoDictNew build
 * section-title-to-text dictionaries, while GetInfo builds one flat string that keeps every
 * heading. connect_mode selects the Wi-Fi or the mobile section, and diagnostic_mode equal to
 * MODE_FULL adds the AMS ping section. AddWifi and ExistsWifi maintain the scan list, and the
 * static channel helpers map 2.4 GHz channel numbers to MHz.
 */
using System.Collections.Generic;


namespace MIRINOR.Common.Model
{

    /// <summary> DiagnosticsItem
    /// 
    /// Diagnostics Item Data Format for stats collection. 
    /// 
    /// </summary> 
    public class DiagnosticsItem
    {
        // CHANNEL WIDTH CONSTANT
        public static int CHANNEL_WIDTH_20MHZ = 0;
        public static int CHANNEL_WIDTH_40MHZ = 1;
        public static int CHANNEL_WIDTH_80MHZ = 2;
        public static int CHANNEL_WIDTH_160MHZ = 3;
        public static int CHANNEL_WIDTH_80MHZ_PLUS_MHZ = 4;

        // NETWORK TYPE CONSTANT
        public static string NO_NETWORK = "Not Connected";
        /// <summary>
        /// connect_mode is compared with == against these values, so only exactly "Wifi" or
        /// "Mobile" selects a section; any other value, including null, selects neither.
        /// </summary>
        public static string WIFI_NETWORK = "Wifi";
        public static string MOBILE_NETWORK = "Mobile";

        // MODE CONSTANT
        public static string MODE_BASIC = "Basic";
        /// <summary>
        /// diagnostic_mode must be exactly "Full" for the AMS ping section to appear in any of the
        /// three renderers.
        /// </summary>
        public static string MODE_FULL = "Full";

        // NEWLINE CHARACTER
        public static string NL = "\n";

        /// <summary>
        /// A plain field, unlike the properties below; it is printed as "network type" only inside
        /// the Wi-Fi section.
        /// </summary>
        public string network_type;

        public string diagnostic_mode { get; set; }
        public string connect_mode { get; set; }
        public string ssid { get; set; }
        public string bssid { get; set; }
        public string rssi { get; set; }
        public string ch_freq { get; set; }
        public string ch_bandwidth { get; set; }
        public string ch_band { get; set; }
        public string ch_number { get; set; }
        public string encrypt_type { get; set; }
        public string link_speed { get; set; }// link speed in Mbps

        public string carrier_name { get; set; }
        public string carrier_data_network { get; set; }
        public string carrier_network { get; set; }

        /// <summary>
        /// Null until the first AddWifi call; every renderer skips the scan output while it is
        /// null.
        /// </summary>
        public List<DiagnosticWifiItem> wifi_info { get; set; }

        public string wan_ip { get; set; }
        public string lan_ip { get; set; }
        public string gateway_ip { get; set; }
        public string dns_ip { get; set; }
        public string dhcp_ip { get; set; }
        public string dhcp_lease { get; set; }
        public string mac_address { get; set; }
        public string net_mask { get; set; }

        public string failed_auth { get; set; }
        public string connectivity_state { get; set; }

        public string device_model { get; set; }
        public string device_make { get; set; }
        public string os { get; set; }
        public string os_version { get; set; }
        public string device_serial { get; set; }

        public string application_id { get; set; }
        public string application_version { get; set; }

        // ping test
        public string ams_m1_ping { get; set; }
        public string ams_singtel_ping { get; set; }
        public string ams_starhub_ping { get; set; }
        public string ams_simba_ping { get; set; }
        public string common_google_ping { get; set; }

        // speed test
        public string upload_speed { get; set; }
        /// <summary>
        /// The only speed value rendered; it appears only when connect_mode is not "Not Connected".
        /// </summary>
        public string download_speed { get; set; }

        /// <summary>
        /// GetInfoDict and GetInfo print this text, while GetInfoDictNew uses it only to decide
        /// whether to print exceptionCount.
        /// </summary>
        public string exception { get; set; }

        /// <summary>
        /// Not updated anywhere in this class; its value is printed by GetInfoDictNew when
        /// exception is non-empty.
        /// </summary>
        public int exceptionCount { get; set; }


        // channel frequencies in MHz
        private static List<int> channelsFrequency = new List<int>
        {
            // channel 0 has no frequency because the list starts at zero index
            // channel 1 has the frequency of 2412 MHz
            0, 2412, 2417, 2422, 2427, 2432, 2437, 2442, 2447, 2452, 2457, 2462, 2467, 2472, 2484
        };

        // returns the frequency of the given wifi channel
        public static int getFrequencyFromChannel(int channel)
        {
            // Looks the channel up in the table by index: channel 6 gives 2437, channel 14 gives
            // 2484 and channel 0 gives 0. Channels outside 0 to 14 make the List indexer throw
            // ArgumentOutOfRangeException.
            return channelsFrequency[channel];
        }

        // returns the wifi channel of the given frequency
        public static int getChannelFromFrequency(int frequency)
        {
            // IndexOf returns the channel for a listed frequency, so 2437 gives 6. Any unlisted
            // frequency, such as a 5 GHz 5180, gives -1.
            return channelsFrequency.IndexOf(frequency);
        }

        /// <summary>
        /// Returns "" for null or empty info even when the tag is set, which lets callers test a
        /// whole concatenated section against "". For example GetSetting("RSSI", "-60") gives "RSSI
        /// : -60\n", and with nl false the newline is dropped.
        /// </summary>
        public string GetSetting(string tag, string info, bool nl=true)
        {
            if (string.IsNullOrEmpty(info))
            {
                return "";
            }

            if (nl)
            {
                return tag + " : " + info + NL;
            }
            else
            {
                return tag + " : " + info;
            }
        }

        /// <summary>
        /// Adds each section only when its text is non-empty, under fixed keys, so a section
        /// missing from the result means all of its values were empty or its mode condition failed.
        /// </summary>
        public Dictionary<string, string> GetInfoDict()
        {
            var dict = new Dictionary<string, string>();


            //diagnostics basics
            string diagnostic = GetSetting("Diagnostics Mode", diagnostic_mode, true) + GetSetting("Connectivity Mode", connect_mode, true);   
            // This is "" only when both diagnostic_mode and connect_mode are empty.
            if (diagnostic != "")
            {
                 dict.Add("Diagnostics Information", diagnostic);
            }
            
            //this is device information
            string device = GetSetting("Device Model", device_model, true) + GetSetting("Device Make", device_make, true)+GetSetting("Device OS",os, true) + GetSetting("Device OS Version", os_version, true)+GetSetting ("Application ID", application_id, true) + GetSetting ("Application Version",application_version, true);
            if ( device != "")
            {
                dict.Add("Device Information", device);
            }

            // wifi ssid and bssid info
            if (connect_mode == WIFI_NETWORK)
            {
                    // Both the Wi-Fi and the network sections are built only for "Wifi", and each
                    // one is added only if at least one of its values is non-empty.
                    string wifidata = GetSetting("Service Set Identifier (SSID)", ssid, true) + GetSetting("Basic Service Set Identifier (BSSID)", bssid, true) + GetSetting("Received Signal Strength Indicator (RSSI)", rssi, true) + GetSetting("Channel Frequency", ch_freq, true) + GetSetting("Channel bandwidth", ch_bandwidth, true) + GetSetting("network type", network_type, true) + GetSetting("encryption type", encrypt_type, true) + GetSetting("radio link speed", link_speed, true);
                    if (wifidata != "")
                    {
                        dict.Add("Wifi Information", wifidata);
                    }

                    string networkdata= GetSetting("WAN IP", wan_ip, true) + GetSetting("LAN IP", lan_ip, true) + GetSetting("Gateway IP", gateway_ip, true) + GetSetting("DNS Servers(s)", dns_ip, true) + GetSetting("DHCP server", dhcp_ip, true) + GetSetting("DHCP lease time", dhcp_lease, true) + GetSetting("Network Mask", net_mask, true) + GetSetting("MAC Address", mac_address, true);
                    if (networkdata != "")
                    {
                        // The key ends with a space, so any lookup must use "Network information "
                        // exactly.
                        dict.Add("Network information ", networkdata);
                    }
            }
            else if ( connect_mode == MOBILE_NETWORK)
            {
                string mobiledata=GetSetting("Carrier Name", carrier_name, true) + GetSetting("Carrier Data Network", carrier_data_network, true) + GetSetting("Carrier Network", carrier_network, true);
                if (mobiledata  != "")
                {
                    dict.Add("Mobile Information", mobiledata);
                }
            }
            
            if (wifi_info != null)
            {
                int j = 0;
                foreach (var item in wifi_info)
                {
                    j = j + 1;
                    // Each scan gets its own entry, keyed "Wifi Scan - 1", "Wifi Scan - 2" and so
                    // on. Because the header line is always present, the text is never empty and a
                    // scan with all-empty fields still gets an entry.
                    string wifiscans = "Wifi Scan - " + j.ToString() + NL 
                        + GetSetting("Wifi SSID", item.ssid, true) 
                        + GetSetting("Wifi BSSID", item.bssid, true) 
                        + GetSetting("Wifi Network Type", item.network_type, true) 
                        + GetSetting("Wifi Channel Width", item.channel_width, true) 
                        + GetSetting("Wifi Channel Freq", item.frequency, true) 
                        + GetSetting("Wifi Op Name", item.operatorFriendlyName, true);
                    
                    if (wifiscans != "")
                    {
                        dict.Add("Wifi Scan - " + j.ToString(),wifiscans);
                    }
                }
            }

            // A null connect_mode also passes this test, so the speed and ping sections can appear
            // with no connectivity mode set.
            if(connect_mode != NO_NETWORK)
            {
                string speeddata=GetSetting("Download Speed Test", download_speed, true);
                if (speeddata != "")
                {
                    dict.Add("Speed Tests", speeddata);
                }
            }

            if(connect_mode != NO_NETWORK)
            {
                string genpingdata=GetSetting("Ping Test", common_google_ping, true);
                if (genpingdata != "")
                {
                    dict.Add("General Ping Tests", genpingdata);
                }
            }

            // The four operator pings are grouped into one entry only in full mode.
            if (diagnostic_mode == MODE_FULL)
            {
                string amspingdata=GetSetting("M1", ams_m1_ping, true) 
                    + GetSetting("Singtel", ams_singtel_ping, true) 
                    + GetSetting("StarHub", ams_starhub_ping, true)
                    + GetSetting("SIMBA", ams_simba_ping, true) 
                    ;
                if (amspingdata != "")
                {
                    dict.Add("AMS Ping Tests", amspingdata);
                }
            }

            // The raw exception text is added, unlike GetInfoDictNew, which shows only the count.
            if(!string.IsNullOrEmpty(exception))
            {
                dict.Add("Exceptions", exception);
            }

            return dict;
        }

        /// <summary>
        /// Matches GetInfoDict except in two places. All scans go into a single "Wifi Scan Results"
        /// entry, with RSSI and channel number added per scan. The Exceptions entry shows
        /// exceptionCount instead of the text.
        /// </summary>
        public Dictionary<string, string> GetInfoDictNew()
        {
            var dict = new Dictionary<string, string>();

            //diagnostics basics
            string diagnostic = GetSetting("Diagnostics Mode", diagnostic_mode, true) + GetSetting("Connectivity Mode", connect_mode, true);
            if (diagnostic != "")
            {
                dict.Add("Diagnostics Information", diagnostic);
            }

            //this is device information
            string device = GetSetting("Device Model", device_model, true) + 
                GetSetting("Device Make", device_make, true) + 
                GetSetting("Device OS", os, true) + 
                GetSetting("Device OS Version", os_version, true) + 
                GetSetting("Application ID", application_id, true) + 
                GetSetting("Application Version", application_version, true);

            if (device != "")
            {
                dict.Add("Device Information", device);
            }

            // wifi ssid and bssid info
            if (connect_mode == WIFI_NETWORK)
            {
                string wifidata = GetSetting("Service Set Identifier (SSID)", ssid, true) + 
                    GetSetting("Basic Service Set Identifier (BSSID)", bssid, true) + 
                    GetSetting("Received Signal Strength Indicator (RSSI)", rssi, true) + 
                    GetSetting("Channel Frequency", ch_freq, true) + 
                    GetSetting("Channel bandwidth", ch_bandwidth, true) + 
                    GetSetting("network type", network_type, true) + 
                    GetSetting("encryption type", encrypt_type, true) + 
                    GetSetting("radio link speed", link_speed, true);

                if (wifidata != "")
                {
                    dict.Add("Wifi Information", wifidata);
                }

                string networkdata = GetSetting("WAN IP", wan_ip, true) 
                    + GetSetting("LAN IP", lan_ip, true) 
                    + GetSetting("Gateway IP", gateway_ip, true) 
                    + GetSetting("DNS Servers(s)", dns_ip, true) 
                    + GetSetting("DHCP server", dhcp_ip, true) 
                    + GetSetting("DHCP lease time", dhcp_lease, true) 
                    + GetSetting("Network Mask", net_mask, true) 
                    + GetSetting("MAC Address", mac_address, true);
                if (networkdata != "")
                {
                    dict.Add("Network information ", networkdata); 
                }
            }
            else if (connect_mode == MOBILE_NETWORK)
            {
                string mobiledata = GetSetting("Carrier Name", carrier_name, true) + 
                    GetSetting("Carrier Data Network", carrier_data_network, true) + 
                    GetSetting("Carrier Network", carrier_network, true);

                if (mobiledata != "")
                {
                    dict.Add("Mobile Information", mobiledata);
                }
            }

            if (wifi_info != null)
            {
                int j = 0;
                string wifidata = "";
                foreach (var item in wifi_info)
                {
                    
                    j = j + 1;

                    // Scans are appended in list order, each ending with an extra NL. Two scans
                    // give "Wifi Scan - 1\n...\n\nWifi Scan - 2\n...\n\n".
                    wifidata = wifidata + "Wifi Scan - " + j.ToString() + NL
                        + GetSetting("Wifi SSID", item.ssid, true)
                        + GetSetting("Wifi BSSID", item.bssid, true)
                        + GetSetting("Wifi Network Type", item.network_type, true)
                        + GetSetting("Wifi RSSI", item.rssi, true)
                        + GetSetting("Wifi Channel Freq", item.frequency, true)
                        + GetSetting("Wifi Channel Number", item.channel_number, true)
                        + GetSetting("Wifi Channel Width", item.channel_width, true)
                        + GetSetting("Wifi Op Name", item.operatorFriendlyName, true) 
                        + NL;
                    

                }
                // The text is empty only when wifi_info is an empty list, in which case no scan
                // entry is added.
                if (wifidata != "")
                {
                    dict.Add("Wifi Scan Results", wifidata);
                }
            }

            if (connect_mode != NO_NETWORK)
            {
                string speeddata = GetSetting("Download Speed Test", download_speed, true);
                if (speeddata != "")
                {
                    dict.Add("Speed Tests", speeddata);
                }
            }

            if (connect_mode != NO_NETWORK)
            {
                string genpingdata = GetSetting("Ping Test", common_google_ping, true);
                if (genpingdata != "")
                {
                    dict.Add("General Ping Tests", genpingdata);
                }
            }

            if (diagnostic_mode == MODE_FULL)
            {
                string amspingdata = GetSetting("M1", ams_m1_ping, true)
                    + GetSetting("Singtel", ams_singtel_ping, true)
                    + GetSetting("StarHub", ams_starhub_ping, true)
                    + GetSetting("SIMBA", ams_simba_ping, true);

                if (amspingdata != "")
                {
                    dict.Add("AMS Ping Tests", amspingdata);
                }
            }

            // This has the same effect as !string.IsNullOrEmpty(exception).
            if (exception !="" && exception != null)
            {
                dict.Add("Exceptions", exceptionCount.ToString());
              
            }

            return dict;
        }

        /// <summary>
        /// Unlike the dictionary builders, every section heading is written even when all of its
        /// lines are empty. Scan blocks end with "Wifi Channel RSSI" and have no blank line between
        /// them. download_speed is not included, and the exception text is always appended.
        /// </summary>
        public string GetInfo()
        {
            string info = "Diagnostics Information" + NL + 
                GetSetting("Diagnostics Mode", diagnostic_mode, true) + 
                GetSetting("Connectivity Mode", connect_mode, true) +

                "Device Information" + NL + 
                GetSetting("Device Model", device_model, true) + 
                GetSetting("Device Make", device_make, true) + 
                GetSetting("Device OS", os, true) + 
                GetSetting("Device OS Version", os_version, true) + 
                GetSetting("Application ID", application_id, true) + 
                GetSetting("Application Version", application_version, true);

                // wifi ssid and bssid info
            if (connect_mode == WIFI_NETWORK)
            {
                    // The Network information heading follows the Wi-Fi lines directly in the same
                    // block.
                    info = info + "Wifi Information" + NL + 
                        GetSetting("Service Set Identifier (SSID)", ssid, true) + 
                        GetSetting("Basic Service Set Identifier (BSSID)", bssid, true) + 
                        GetSetting("Received Signal Strength Indicator (RSSI)", rssi, true) + 
                        GetSetting("Channel Frequency", ch_freq, true) + 
                        GetSetting("Channel bandwidth", ch_bandwidth, true) + 
                        GetSetting("network type", network_type, true) + 
                        GetSetting("encryption type", encrypt_type, true) + 
                        GetSetting("radio link speed", link_speed, true) +

                        "Network information " + NL + 
                        GetSetting("WAN IP", wan_ip, true) + 
                        GetSetting("LAN IP", lan_ip, true) + 
                        GetSetting("Gateway IP", gateway_ip, true) + 
                        GetSetting("DNS Servers(s)", dns_ip, true) + 
                        GetSetting("DHCP server", dhcp_ip, true) + 
                        GetSetting("DHCP lease time", dhcp_lease, true) + 
                        GetSetting("Network Mask", net_mask, true) + 
                        GetSetting("MAC Address", mac_address, true);

            }
            else if ( connect_mode == MOBILE_NETWORK)
            {
                info = info + "Mobile Information" + NL + 
                    GetSetting("Carrier Name", carrier_name, true) + 
                    GetSetting("Carrier Data Network", carrier_data_network, true) + 
                    GetSetting("Carrier Network", carrier_network, true);

            }

            if (wifi_info != null)
            {
                int j = 0;
                foreach (var item in wifi_info)
                {
                    j = j + 1;

                    info = info + "Wifi Scan - " + j.ToString() + NL + GetSetting("Wifi SSID", item.ssid, true) + GetSetting("Wifi BSSID", item.bssid, true) + GetSetting("Wifi Network Type", item.network_type, true) + GetSetting("Wifi Channel Width", item.channel_width, true) + GetSetting("Wifi Channel Freq", item.frequency, true) + GetSetting("Wifi Op Name", item.operatorFriendlyName, true) + GetSetting("Wifi Channel RSSI", item.rssi, true);
                }
            }

            if(connect_mode != NO_NETWORK)
            {
                info = info + "General Ping Tests" + NL + GetSetting("Ping Test", common_google_ping, true);
            }

            if (diagnostic_mode == MODE_FULL)
            {
                    info = info + "AMS Ping Tests" + NL + GetSetting("M1", ams_m1_ping, true) + GetSetting("Singtel", ams_singtel_ping, true) + GetSetting("StarHub", ams_starhub_ping, true) + GetSetting("SIMBA", ams_simba_ping, true);
            }

            // A null exception concatenates as an empty string, so the heading and the five
            // trailing newlines are written in every case.
            info = info + "Exceptions encountered" + NL + exception +NL + NL +NL + NL +NL ;
            
            return info;
        }

        // BEGIN HELPER METHOD

        public void AddWifi(string ssid, string bssid, string network_type, string channel_width, string frequency, string operatorFriendlyName,string rssi ="",string channelband="", string channelnumber="")
        {
            // Appends with no duplicate check, so callers that want each SSID once should test
            // ExistsWifi first. rssi, channelband and channelnumber default to "", which
            // GetSetting drops from the output.
            var info = new DiagnosticWifiItem
            {
                ssid = ssid,
                bssid = bssid,
                channel_width = channel_width,
                frequency = frequency,
                network_type = network_type,
                operatorFriendlyName = operatorFriendlyName,
                rssi = rssi,
                channel_band =channelband,
                channel_number=channelnumber

            };

            // The list is created on the first add, so wifi_info stays null while there are no
            // scans.
            if (wifi_info == null)
            {
                wifi_info = new List<DiagnosticWifiItem>();
            }
            wifi_info.Add(info);
        }

        /// <summary>
        /// Matches SSIDs exactly and case-sensitively and returns false when there are no scans. A
        /// null ssid matches stored entries whose ssid is null.
        /// </summary>
        public bool ExistsWifi(string ssid)
        {
            if (wifi_info == null)
            {
                return false;
            }
            foreach (var info in wifi_info)
            {
                if (info.ssid == ssid)
                {
                    return true;
                }
            }
            return false;
        }
    }

  
}
