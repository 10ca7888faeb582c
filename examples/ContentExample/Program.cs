// The library's content as an app uses it: the app hands in its portable implementations (files in
// a folder, settings, network), points UpgradeManager.urlpath at the content server (the first
// argument), updates its content and prints the hotspots near a point (LAT LON) and the FAQ categories.
using System.Globalization;
using MIRINOR.Common.Enums;
using MIRINOR.Common.Manager;
using MIRINOR.Common.Portable;

// The arguments are URL, then LAT and LON. The coordinates are read only when both are given, in
// invariant format such as 1.30; otherwise the defaults apply.
var url = args.Length > 0 ? args[0] : "http://127.0.0.1:5080/files/app_2_0";
var lat = args.Length > 2 ? double.Parse(args[1], CultureInfo.InvariantCulture) : 1.3040;
var lon = args.Length > 2 ? double.Parse(args[2], CultureInfo.InvariantCulture) : 103.8320;

// Each run works in a new temporary folder, which is not removed afterwards. One AppPlatform
// serves as file helper, settings and network info.
var platform = new AppPlatform(Directory.CreateTempSubdirectory("wsg-content").FullName);
FileNativeHelper.Init(platform);
PreferenceHelper.init(platform);
NetInfo.init(platform);
UpgradeManager.urlpath = url;

// A failed update ends the program with exit code 1.
if (!UpgradeManager.PrepareSystem(true))
{
    Console.Error.WriteLine("Could not update the content from " + url);
    return 1;
}
Console.WriteLine("Content " + UpgradeManager.GetVersion().version + " saved in " + platform.BasePath);
Console.WriteLine("Hotspots near " + lat + ", " + lon + ":");
foreach (var g in HotspotManager.GetNearbyHotspotGroups(lat, lon))
{
    Console.WriteLine("  " + g.location + ", " + g.address + " (" + g.opname + ", " + g.count + " access points) " + HotspotManager.GetDistance(g.range));
}
Console.WriteLine("FAQ categories:");
foreach (var category in FaqManager.GetCategoryGroups())
{
    Console.WriteLine("  " + category.Key + ": " + string.Join(" / ", category.Value));
}
Console.WriteLine("News:");
foreach (var news in NewsManager.GetNews())
{
    // News without an image URL gets no tag; otherwise the tag tells whether that file exists
    // under the content folder.
    var image = string.IsNullOrEmpty(news.imageurl) ? "" : File.Exists(Path.Combine(platform.BasePath, news.imageurl)) ? " [image saved]" : " [no image]";
    Console.WriteLine("  " + news.title + image);
}
return 0;

// The app's portable implementations: its files in a folder, its settings in memory, on Wi-Fi.
class AppPlatform : IFileNativeHelper, ISettings, INetworkInfo
{
    /// <summary>
    /// Settings live only in this dictionary, so they are lost when the program exits.
    /// </summary>
    private readonly Dictionary<string, object> values = new Dictionary<string, object>();
    public string BasePath { get; }

    public AppPlatform(string basePath) { BasePath = basePath; }

    public OSType GetOSType() => OSType.Linux;
    public string GetSeparator() => Path.DirectorySeparatorChar.ToString();
    public string GetBasePath() => BasePath;
    /// <summary>
    /// Bundled assets are read from a bundle folder beside the program's binaries.
    /// </summary>
    public string GetBundlePath() => Path.Combine(AppContext.BaseDirectory, "bundle");
    public bool CopyResourceToLocal(string asset, bool appversionchanged = false)
    {
        var from = Path.Combine(GetBundlePath(), asset);
        if (!File.Exists(from)) return false;
        // File.Copy does not create folders, so the target's folder is made first; an existing
        // file is overwritten.
        Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(BasePath, asset)));
        File.Copy(from, Path.Combine(BasePath, asset), true);
        return true;
    }

    /// <summary>
    /// A value stored under another type makes this cast throw. Any value type can be stored,
    /// unlike in the Android settings.
    /// </summary>
    public T GetValueOrDefault<T>(string key, T defaultValue = default) => values.TryGetValue(key, out var v) ? (T)v : defaultValue;
    public bool AddOrUpdateValue(string key, object value) { values[key] = value; return true; }
    public bool Store(Dictionary<string, object> newValues) { foreach (var kv in newValues) values[kv.Key] = kv.Value; return true; }
    public void Clear() => values.Clear();

    /// <summary>
    /// The network is always reported as connected Wi-Fi with the loopback address.
    /// </summary>
    public bool HasNetworkConnection() => true;
    public string IPV4Address() => "127.0.0.1";
    public bool IsWiFiConnected() => true;
}
