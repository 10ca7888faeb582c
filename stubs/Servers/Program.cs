// The stand-in servers' launcher: `ams PORT` starts the stand-in account server on 127.0.0.1:PORT,
// `content PORT FOLDER` the content server with the content in FOLDER, `diagnostics PORT` the
// diagnostics endpoints; each runs until it is stopped (Ctrl+C).
namespace MIRINOR.Stubs.Servers
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            var port = args.Length > 1 ? int.Parse(args[1]) : 0;
            IDisposable server;
            switch (args.Length > 0 ? args[0] : "")
            {
                case "ams":
                    server = new AmsServer(port);
                    Console.WriteLine("Stand-in account server on " + ((AmsServer)server).Url);
                    break;
                case "content":
                    var content = new ContentServer(port);
                    content.Load(args[2]);
                    server = content;
                    Console.WriteLine("Stand-in content server: UpgradeManager.urlpath = " + content.ContentUrl);
                    break;
                case "diagnostics":
                    var diagnostics = new DiagnosticsServer(port);
                    server = diagnostics;
                    Console.WriteLine("Stand-in diagnostics: FORMSSG_URL = " + diagnostics.FormSgUrl);
                    Console.WriteLine("GFORMS_URL = " + diagnostics.GoogleFormUrl + ", urlpath = " + diagnostics.SpeedTestUrl);
                    break;
                default:
                    Console.Error.WriteLine("usage: Servers ams PORT | content PORT FOLDER | diagnostics PORT");
                    Environment.Exit(2);
                    return;
            }
            var stop = new ManualResetEventSlim();
            Console.CancelKeyPress += (s, e) => { e.Cancel = true; stop.Set(); };
            AppDomain.CurrentDomain.ProcessExit += (s, e) => stop.Set();
            stop.Wait();
            server.Dispose();
        }
    }
}
