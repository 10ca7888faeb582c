/*
 * Checks the diagnostics report built from a filled item, its delivery to two form endpoints
 * served by a local server, the download speed test and the ping step. Each test points the static
 * URLs or host list of DiagnosticsManager at the local server or at names that cannot resolve.
 * Dispose puts back the values captured when the instance was built, calls Init(null) and stops
 * the server, so one test's static changes do not reach the next.
 */
using MIRINOR.Common.Manager;
using MIRINOR.Common.Model;
using MIRINOR.Stubs.Servers;
using Xunit;

namespace MIRINOR.Common.Tests
{
    // Diagnostics: the report's text, its submission to the stand-in forms, the speed test and the pings.
    public class DiagnosticsTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets its own server and its own
        /// record of submissions.
        /// </summary>
        private readonly DiagnosticsServer server = new DiagnosticsServer();
        /// <summary>
        /// These are captured before any test changes them, so Dispose can restore the originals.
        /// </summary>
        private readonly string formSg = DiagnosticsManager.FORMSSG_URL, googleForm = DiagnosticsManager.GFORMS_URL;
        private readonly string urlpath = DiagnosticsManager.urlpath;
        private readonly string[] amshosts = DiagnosticsManager.amshosts;

        public void Dispose()
        {
            DiagnosticsManager.FORMSSG_URL = formSg;
            DiagnosticsManager.GFORMS_URL = googleForm;
            DiagnosticsManager.urlpath = urlpath;
            DiagnosticsManager.amshosts = amshosts;
            // Undoes the Init(new TestPlatform()) made in SubmissionReachesTheForms.
            DiagnosticsManager.Init(null);
            server.Dispose();
        }

        /// <summary>
        /// Fills every field and adds one scanned network, so each report section that depends on a
        /// field has content. connectMode picks the Wi-Fi or mobile branch, and mode defaults to
        /// Full.
        /// </summary>
        private static DiagnosticsItem Item(string connectMode, string mode = "Full")
        {
            var item = new DiagnosticsItem
            {
                diagnostic_mode = mode,
                connect_mode = connectMode,
                device_model = "Pixel 7",
                device_make = "Google",
                os = "Android",
                os_version = "14",
                ssid = "Wireless@SGx",
                lan_ip = "10.0.0.23",
                carrier_name = "Singtel",
                download_speed = "12.5 Mbps",
                ams_m1_ping = "23 ms",
                exception = ""
            };
            item.AddWifi("Wireless@SGx", "00:1a:2b:3c:4d:5e", "WPA2-Enterprise", "20MHz", "2437", "Singtel");
            return item;
        }

        [Fact]
        public void ReportTextForWiFiAndMobile()
        {
            // Sections are keyed by heading, and each value is a block of "label : value" lines
            // that ends in a newline. The network heading key has a trailing space, and lookups
            // must match it exactly.
            var wifi = Item(DiagnosticsItem.WIFI_NETWORK).GetInfoDict();
            Assert.Equal("Service Set Identifier (SSID) : Wireless@SGx\n", wifi["Wifi Information"]);
            Assert.Equal("LAN IP : 10.0.0.23\n", wifi["Network information "]);
            Assert.StartsWith("Wifi Scan - 1\nWifi SSID : Wireless@SGx\n", wifi["Wifi Scan - 1"]);
            Assert.Equal("Download Speed Test : 12.5 Mbps\n", wifi["Speed Tests"]);
            Assert.Equal("M1 : 23 ms\n", wifi["AMS Ping Tests"]);
            // A Wi-Fi report leaves out the mobile section. An empty exception string gives no
            // Exceptions section, and neither does a bare item with no exception set.
            Assert.False(wifi.ContainsKey("Mobile Information"));
            Assert.False(wifi.ContainsKey("Exceptions"));
            Assert.False(new DiagnosticsItem { diagnostic_mode = "Full", connect_mode = DiagnosticsItem.WIFI_NETWORK }.GetInfoDict().ContainsKey("Exceptions"));

            // Mobile mode swaps the Wi-Fi section for the mobile one, and Basic mode also drops
            // the ping section.
            var mobile = Item(DiagnosticsItem.MOBILE_NETWORK, DiagnosticsItem.MODE_BASIC).GetInfoDict();
            Assert.Equal("Carrier Name : Singtel\n", mobile["Mobile Information"]);
            Assert.False(mobile.ContainsKey("Wifi Information"));
            Assert.False(mobile.ContainsKey("AMS Ping Tests"));

            // GetDiagnosticsGroups returns, for each heading, a list of tab-separated label and
            // value strings instead of one block of text.
            var groups = DiagnosticsManager.GetDiagnosticsGroups(Item(DiagnosticsItem.MOBILE_NETWORK));
            Assert.Equal(new[] { "Diagnostics Mode:\tFull", "Connectivity Mode:\tMobile" }, groups["Diagnostics Information"]);
            Assert.Equal(new[] { "Device Model:\tPixel 7", "Device Make:\tGoogle", "Device OS:\tAndroid", "Device OS Version:\t14" }, groups["Device Information"]);
        }

        [Fact]
        public void SubmissionReachesTheForms()
        {
            DiagnosticsManager.FORMSSG_URL = server.FormSgUrl;
            DiagnosticsManager.GFORMS_URL = server.GoogleFormUrl;
            var item = Item(DiagnosticsItem.WIFI_NETWORK);
            // The first two calls run with no platform set. After Init the same item is sent
            // again, and the server records every post in order, so the expected sequence is
            // FormSG, Google, FormSG.
            Assert.True(DiagnosticsManager.SubmitDiagnostics(item));
            Assert.True(DiagnosticsManager.SubmitToGoogleForm(item));
            DiagnosticsManager.Init(new TestPlatform());
            Assert.True(DiagnosticsManager.SubmitDiagnostics(item));
            Assert.Equal(new[] { "FormSG", "Google", "FormSG" }, server.Submissions.Select(s => s.Form));
            // Each recorded post must hold the same sections as the item's own report.
            Assert.All(server.Submissions, s => Assert.Equal(item.GetInfoDict(), s.Info));

            // A null item and form ids the server does not know both return false and add nothing,
            // so the count stays at the three posts above.
            Assert.False(DiagnosticsManager.SubmitDiagnostics(null));
            DiagnosticsManager.FORMSSG_URL = server.Url + "api/v3/forms/unknown/submissions/email";
            DiagnosticsManager.GFORMS_URL = server.Url + "forms/d/e/unknown/formResponse";
            Assert.False(DiagnosticsManager.SubmitDiagnostics(item));
            Assert.False(DiagnosticsManager.SubmitToGoogleForm(item));
            Assert.Equal(3, server.Submissions.Count);
        }

        [Fact]
        public void SpeedTestDownloadsTheFile()
        {
            DiagnosticsManager.urlpath = server.SpeedTestUrl;
            // Any positive speed counts. A missing file must give exactly 0 rather than an
            // exception.
            Assert.True(DiagnosticsManager.TestDownloadSpeed() > 0);
            DiagnosticsManager.urlpath = server.Url + "missing.png";
            Assert.Equal(0, DiagnosticsManager.TestDownloadSpeed());
        }

        [Fact]
        public void PingThatCannotResolveItsHostIsRecorded()
        {
            // A name under .invalid does not resolve, so every ping fails at name lookup.
            DiagnosticsManager.amshosts = new[] { "ams.wireless-sg.invalid", "ams.wireless-sg.invalid", "ams.wireless-sg.invalid" };
            var item = new DiagnosticsItem();
            Assert.False(DiagnosticsManager.PingAMS(item));
            Assert.False(DiagnosticsManager.PingAMS(item));
            // Failures are kept on the item instead of being thrown. After two calls the count is
            // 2, the stored text starts with the exception type, and no ping time is written.
            Assert.Equal(2, item.exceptionCount);
            Assert.Contains("PingException", item.exception.Split('\n')[0]);
            Assert.Null(item.ams_m1_ping);
        }
    }
}
