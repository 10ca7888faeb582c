/*
 * Exercises the small helpers: version parsing, zip round trips, date conversion, map distance,
 * the Expect checks and Error notifications, timer timeout policies, the transaction id derived
 * from the device id, log level filtering and the portable registries. Tests that change the error
 * hook, the console or the log level set them back in finally blocks.
 */
using MIRINOR.Common.Helpers;
using MIRINOR.Common.Portable;
using MIRINOR.Common.Test;
using Xunit;

namespace MIRINOR.Common.Tests
{
    public class UtilityTests
    {
        [Fact]
        public void VersionsAreFilledToFourParts()
        {
            Assert.Equal(new Version(1, 2, 0, 0), VersionHelper.MakeVersion("1.2"));
            Assert.Equal(new Version(1, 2, 3, 4), VersionHelper.MakeVersion("1.2.3.4.5"));
            Assert.True(VersionHelper.MakeVersion("2.10") > VersionHelper.MakeVersion("2.9.9"));
        }

        [Fact]
        public void ZipRoundTripsUnicodeText()
        {
            // The text repeats, so it must compress to a shorter string. The non-Latin characters
            // check that Unicode survives the round trip.
            var text = string.Concat(Enumerable.Repeat("Wireless@SG 无线 ", 50));
            var zipped = ZipHelper.Zip(text);
            Assert.True(zipped.Length < text.Length);
            Assert.Equal(text, ZipHelper.UnZip(zipped));
        }

        [Fact]
        public void DatesConvertFromUnixTimeAndText()
        {
            // Text of digits alone is read as Unix seconds and converted to local time. Other text
            // is parsed as a date, here day first, and empty text gives the default date.
            Assert.Equal(new DateTime(2020, 1, 1, 0, 0, 0, DateTimeKind.Utc).ToLocalTime(), "1577836800".ToDateTime());
            Assert.Equal(new DateTime(2021, 3, 4), "04/03/2021".ToDateTime());
            Assert.Equal(default(DateTime), "".ToDateTime());
            Assert.Equal(1577836800L, ((object)"1577836800").ToUnixDate());
            // ToUnixDate gives 0 for empty text and -1 for text that is not a date.
            Assert.Equal(0L, ((object)"").ToUnixDate());
            Assert.Equal(-1L, ((object)"not a date").ToUnixDate());
            var d = new DateTime(2022, 6, 1, 8, 0, 0);
            // A local time taken through Unix seconds and back must come out unchanged.
            Assert.Equal(d, ((object)d.ToUnixDate().ToString()).ToDateTime());
        }

        [Fact]
        public void DistanceIsInKilometresMilesOrNauticalMilesAndUnknownForNoPosition()
        {
            // These two nearby points lie 7.5 to 8 km apart. Unit 'M' divides kilometres by
            // 1.609344, and 'N' multiplies miles by 0.8684; both are checked to six places.
            var km = LocationHelper.distance(1.3521, 103.8198, 1.2903, 103.8520);
            Assert.InRange(km, 7.5, 8.0);
            Assert.Equal(km / 1.609344, LocationHelper.distance(1.3521, 103.8198, 1.2903, 103.8520, 'M'), 6);
            Assert.Equal(km / 1.609344 * 0.8684, LocationHelper.distance(1.3521, 103.8198, 1.2903, 103.8520, 'N'), 6);
            Assert.Equal(0, LocationHelper.distance(1.2905, 103.8520, 1.2905, 103.8520));
            // A latitude and longitude of zero on either end mean no position, and the result is
            // -1 rather than a distance.
            Assert.Equal(-1, LocationHelper.distance(0, 0, 1.29, 103.85));
            Assert.Equal(-1, LocationHelper.distance(1.29, 103.85, 0, 0));
        }

        [Fact]
        public void ExpectRaisesThroughErrorAndProcessNotifies()
        {
            var notified = new List<Exception>();
            // The hook records every exception it is given. The finally block clears it so other
            // tests run without it.
            Error.OnNotifyError = (e, m) => notified.Add(e);
            try
            {
                Expect.AreEqual("a", "a");
                Expect.Contains(new[] { "M1", "SINGTEL" }, "singtel", true);
                var ex = Assert.Throws<ArgumentException>(() => Expect.IsNotNullOrEmpty(""));
                Assert.Contains("string is null or empty", ex.Message);
                Assert.Throws<ArgumentException>(() => Expect.Contains(new[] { "M1" }, "SIMBA"));
                Error.Process(new InvalidOperationException("handled"), "note");
                // There are three notifications: the two failed Expect calls, which also throw
                // ArgumentException, and the direct Error.Process call. Passing checks, including
                // the case-insensitive Contains, notify nothing.
                Assert.Equal(3, notified.Count);
            }
            finally
            {
                Error.OnNotifyError = null;
            }
        }

        [Fact]
        public void TimerServiceTimesOutAfterTheShortPolicyOnly()
        {
            var timer = new TimerService();
            // Start called before any handler or clock is set throws ArgumentNullException.
            Assert.Throws<ArgumentNullException>(() => timer.Start());
            var fired = new ManualResetEventSlim();
            // The clock reads 61 seconds back, so a 60-second limit is already due. Even so, the
            // Long policy must not fire within half a second.
            timer.TimeProvider = () => DateTime.Now.AddSeconds(-61);
            timer.TimeoutHandler = fired.Set;
            timer.Start(TimeoutPolicy.Long);
            Assert.False(fired.Wait(500));
            // The first timer is paused before the same event is reused, so a late Long timeout
            // cannot set it.
            timer.Pause();
            Thread.Sleep(100);

            var shortTimer = new TimerService { TimeProvider = () => DateTime.Now.AddSeconds(-61), TimeoutHandler = fired.Set };
            shortTimer.Start(TimeoutPolicy.Short);
            Assert.True(fired.Wait(5000));
            Assert.Equal(60, shortTimer.TimeoutInSeconds);
        }

        [Fact]
        public void TransIdIsTheDeviceIdCutOrPaddedTo24()
        {
            var platform = TestPlatform.Register();
            // A 16-character id is padded with zeros to 24 characters, and a 32-character id is
            // cut to its first 24.
            Assert.Equal("8f3a61c0d2b4e59700000000", DeviceManager.GetTransId());
            platform.DeviceId = "0123456789abcdef0123456789abcdef";
            Assert.Equal("0123456789abcdef01234567", DeviceManager.GetTransId());
            // With a null platform the id still comes out as 24 characters, zero-padded.
            DeviceManager.Init(null);
            Assert.Equal("053786654500000000000000", DeviceManager.GetTransId());
        }

        [Fact]
        public void DebugLogPrintsFromItsLevelUpAndNothingWhenOff()
        {
            var console = Console.Out;
            var output = new StringWriter();
            // Console output is captured so the printed lines can be checked. It is restored in
            // finally even if logging throws, and the level goes back to INFO for later tests.
            Console.SetOut(output);
            try
            {
                DebugLog.Init(null, true, DebugLogLevel.WARN);
                DebugLog.Log("quiet", DebugLogLevel.INFO);
                DebugLog.Log("loud", DebugLogLevel.ERROR);
                DebugLog.Init(null, true, DebugLogLevel.OFF);
                DebugLog.Log("off", DebugLogLevel.FATAL);
            }
            finally
            {
                Console.SetOut(console);
                DebugLog.Init(null, true, DebugLogLevel.INFO);
            }
            // Only the ERROR line passes the WARN threshold, and OFF silences even FATAL. Text
            // before the first '[' is cut off, so only the level tag and message are compared.
            Assert.Equal(new[] { "[E]      loud" }, output.ToString().Split('\n', StringSplitOptions.RemoveEmptyEntries).Select(l => l.Substring(l.IndexOf('[')).TrimEnd()));
        }

        [Fact]
        public void PortableRegistriesReachTheCallersImplementations()
        {
            var platform = TestPlatform.Register();
            // Append joins successive values under one key with '|'.
            PreferenceHelper.Append("hotspots", "a");
            PreferenceHelper.Append("hotspots", "b");
            Assert.Equal("a|b", PreferenceHelper.GetValueOrDefault<string>("hotspots"));
            Assert.True(FileNativeHelper.SaveBaseFile("Content/x.txt", "saved"));
            Assert.Equal("saved", FileNativeHelper.ReadBaseFile("Content/x.txt", false));
            Assert.Equal("", FileNativeHelper.ReadBaseFile("Content/x.txt", true));
            Assert.Equal(new Uri("ms-appx:///Assets/faq.json"), FileNativeHelper.GenerateOSUri("faq.json"));
            // NetInfo asks the registered platform on each read, so flipping Online after Register
            // takes effect at once.
            platform.Online = false;
            Assert.False(NetInfo.HasNetworkConnection);
            PreferenceHelper.Clear();
            Assert.Equal("none", PreferenceHelper.GetValueOrDefault("hotspots", "none"));
        }
    }
}
