// Stand-in for Microsoft.AppCenter, Microsoft.AppCenter.Analytics and Microsoft.AppCenter.Crashes,
// which NuGet does not serve here. It holds only the members the project calls and records what
// it is given, so that a caller can see what would have been sent.
using System;
using System.Collections.Generic;

namespace Microsoft.AppCenter
{
    public static class AppCenter
    {
        public static string AppSecret { get; private set; }
        public static List<Type> Services { get; } = new List<Type>();

        public static void Start(string appSecret, params Type[] services)
        {
            AppSecret = appSecret;
            Services.AddRange(services);
        }
    }
}

namespace Microsoft.AppCenter.Analytics
{
    public class Analytics { }
}

namespace Microsoft.AppCenter.Crashes
{
    public class Crashes
    {
        public static List<(Exception Error, IDictionary<string, string> Properties)> Errors { get; } =
            new List<(Exception, IDictionary<string, string>)>();

        public static void TrackError(Exception exception, IDictionary<string, string> properties = null)
        {
            lock (Errors) Errors.Add((exception, properties));
        }
    }
}
