/*
 * Checks AppUpdateManager's decisions on versions, store URLs and forced updates against the
 * appversions.txt served by a ContentServer loaded with the sample content. Each test gets its own
 * server and test platform. The constructor points the static UpgradeManager.urlpath at the
 * server. Dispose restores the earlier value, resets WebHelper and deletes the platform's folder.
 */
using MIRINOR.Common.Enums;
using MIRINOR.Common.Helpers;
using MIRINOR.Common.Manager;
using MIRINOR.Stubs.Servers;
using Xunit;

namespace MIRINOR.Common.Tests
{
    // The app update check (AppUpdateManager) against the app versions the stand-in content server serves.
    public class AppUpdateTests : IDisposable
    {
        private readonly ContentServer server = new ContentServer();
        private readonly TestPlatform platform = TestPlatform.Register();
        /// <summary>
        /// Captured in a field initializer, which runs before the constructor replaces urlpath.
        /// </summary>
        private readonly string urlpath = UpgradeManager.urlpath;

        public AppUpdateTests()
        {
            server.Load(ContentTests.SampleContent);
            UpgradeManager.urlpath = server.ContentUrl;
        }

        public void Dispose()
        {
            UpgradeManager.urlpath = urlpath;
            // Undoes the WebHelper.Init(platform) made in ForcedUpdateIsReadPerSystem, which would
            // otherwise outlive that test.
            WebHelper.Init(null);
            server.Dispose();
            Directory.Delete(platform.BasePath, true);
        }

        [Fact]
        public void NewVersionAndMajorUpdateOnlyOnWiFi()
        {
            platform.WiFi = false;
            Assert.False(AppUpdateManager.HasMajorUpdate(OSType.Android, "1.5.0.0"));
            platform.WiFi = true;
            Assert.True(AppUpdateManager.HasMajorUpdate(OSType.Android, "1.5.0.0"));
            Assert.False(AppUpdateManager.HasMajorUpdate(OSType.Android, "2.0.0.9"));

            Assert.True(AppUpdateManager.HasNewAppVersion(OSType.Android, "2.0.0.9"));
            Assert.False(AppUpdateManager.HasNewAppVersion(OSType.Android, "2.1.0.0"));
            Assert.StartsWith("https://play.google.com/store/apps/details", AppUpdateManager.GetUpdateUrl());
        }

        [Fact]
        public void UpdateUrlMustBeInTheStoreFolder()
        {
            // Only the first URL is accepted. Each of the others changes one thing: the folder,
            // the host, the scheme, an empty string or the system.
            Assert.True(AppUpdateManager.CheckUpdateUrl(OSType.Windows, "https://downloads.example/WirelessSG/WirelessSGxV3101000.zip"));
            Assert.False(AppUpdateManager.CheckUpdateUrl(OSType.Windows, "https://downloads.example/Other/WirelessSGxV3101000.zip"));
            Assert.False(AppUpdateManager.CheckUpdateUrl(OSType.Windows, "https://downloads.example.net/WirelessSG/WirelessSGxV3101000.zip"));
            Assert.False(AppUpdateManager.CheckUpdateUrl(OSType.Windows, "http://downloads.example/WirelessSG/WirelessSGxV3101000.zip"));
            Assert.False(AppUpdateManager.CheckUpdateUrl(OSType.Windows, ""));
            Assert.False(AppUpdateManager.CheckUpdateUrl(OSType.Linux, "https://downloads.example/WirelessSG/WirelessSGxV3101000.zip"));
        }

        [Fact]
        public void ForcedUpdateIsReadPerSystem()
        {
            Assert.True(AppUpdateManager.IsForceUpdateEnabled(OSType.Windows));
            Assert.False(AppUpdateManager.IsForceUpdateEnabled(OSType.Android));
            Assert.False(AppUpdateManager.IsForceUpdateEnabled(OSType.Mac));
            // After WebHelper.Init the sample file still gives true. Replacing appversions.txt
            // with an empty file then gives false, so the test expects the file to be read again
            // rather than kept from before.
            WebHelper.Init(platform);
            Assert.True(AppUpdateManager.IsForceUpdateEnabled(OSType.Windows));
            server.Put("appversions.txt", new byte[0]);
            Assert.False(AppUpdateManager.IsForceUpdateEnabled(OSType.Windows));
        }
    }
}
