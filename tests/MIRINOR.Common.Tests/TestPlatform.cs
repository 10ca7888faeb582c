/*
 * Implements the library's five platform interfaces in one object, backed by a temporary folder,
 * an in-memory dictionary and public fields that tests can change. Register creates an instance,
 * gives it a bundle path and a Content folder, and installs it in the file, preference, network
 * and device registries. Calls made through those static helpers then reach this object.
 */
using System.Security;
using MIRINOR.Common.Enums;
using MIRINOR.Common.Portable;

namespace MIRINOR.Common.Tests
{
    // The portable implementations that a caller of the library hands in: files in a folder,
    // settings in memory, a network that can be switched off, a fixed device id and its web response helper.
    public class TestPlatform : IFileNativeHelper, ISettings, INetworkInfo, IDeviceManager, IGetWebResponseHelper
    {
        private static readonly string Root = Directory.CreateTempSubdirectory("wsg").FullName;
        /// <summary>
        /// Each instance gets its own subfolder under the shared root, so tests do not see one
        /// another's files. The root is deleted when the process exits.
        /// </summary>
        public string BasePath = Directory.CreateDirectory(Path.Combine(Root, Guid.NewGuid().ToString("N"))).FullName;

        static TestPlatform()
        {
            AppDomain.CurrentDomain.ProcessExit += (s, e) => Directory.Delete(Root, true);
        }
        public string BundlePath;
        public bool Online = true, WiFi = true;
        public string DeviceId = "8f3a61c0d2b4e597";
        public Dictionary<string, object> Values = new Dictionary<string, object>();

        public static TestPlatform Register()
        {
            var p = new TestPlatform();
            p.BundlePath = Path.Combine(p.BasePath, "bundle");
            Directory.CreateDirectory(Path.Combine(p.BasePath, "Content"));
            FileNativeHelper.Init(p);
            PreferenceHelper.init(p);
            NetInfo.init(p);
            DeviceManager.Init(p);
            return p;
        }

        public OSType GetOSType() => OSType.Linux;
        public string OsType() => GetOSType().ToString();
        public string GetSeparator() => "/";
        public string GetBasePath() => BasePath;
        public string GetBundlePath() => BundlePath;
        /// <summary>
        /// Returns false when the asset is missing from the bundle folder; otherwise it overwrites
        /// any earlier copy in the base folder. The version flag is ignored.
        /// </summary>
        public bool CopyResourceToLocal(string asset, bool appversionchanged = false)
        {
            var from = Path.Combine(BundlePath, asset);
            if (!File.Exists(from)) return false;
            File.Copy(from, Path.Combine(BasePath, asset), true);
            return true;
        }

        /// <summary>
        /// A stored value of a type other than T makes the cast throw instead of falling back to
        /// the default.
        /// </summary>
        public T GetValueOrDefault<T>(string key, T defaultValue = default) => Values.TryGetValue(key, out var v) ? (T)v : defaultValue;
        public bool AddOrUpdateValue(string key, object value) { Values[key] = value; return true; }
        public bool Store(Dictionary<string, object> values) { foreach (var kv in values) Values[kv.Key] = kv.Value; return true; }
        public void Clear() => Values.Clear();

        public bool HasNetworkConnection() => Online;
        public string IPV4Address() => "127.0.0.1";
        /// <summary>
        /// Wi-Fi counts as connected only while the device is also online, so setting Online to
        /// false cuts both.
        /// </summary>
        public bool IsWiFiConnected() => Online && WiFi;

        public string GetDeviceId() => DeviceId;
        public SecureString GetB64Key()
        {
            var s = new SecureString();
            // The key is the base64 of the device id's UTF-8 bytes, so changing DeviceId changes
            // the key.
            foreach (var c in Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(DeviceId))) s.AppendChar(c);
            return s;
        }
    }
}
