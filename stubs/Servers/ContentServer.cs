// Stand-in for the content host that UpgradeManager.urlpath points at (content.example/files/app_2_0),
// and for the publishing that fills it. From the content given to it (an UpdateModel in JSON, the app
// versions, the news images) it makes data.txt as the app reads it: the model zipped (ZipHelper.Zip),
// encrypted (EncryptUpdateData) under a fresh random key in jC, that key RSA-encrypted with the public
// half of the app's content key in yW; and version.txt. It serves them with appversions.txt and the images.
using System.Net;
using System.Text;
using MIRINOR.Common.Helpers;
using MIRINOR.Common.Model;
using Newtonsoft.Json;

namespace MIRINOR.Stubs.Servers
{
    public class ContentServer : StubHttpServer
    {
        // The public half of the content key whose private half the app is handed (examples/ContentExample/content-key.txt).
        public const string PublicKey = "MIIBIjANBgkqhkiG9w0BAQEFAAOCAQ8AMIIBCgKCAQEAuZPl+sQnEQfZicaz5W+2kI5Q3DkHdsgMoAnnvl6r1KZfYAbxyH2maLScvgt+BSaxAqgHqBzbqv+LmCqk5CRt8+G+ndqgya5I1rxCtZfX8dyvceJTUGMAJo5LfP0xsDMlUdeAQBHR+WJ2bGrjYxYO2jQXSU6RATTu8VRNZQiuUlHjw4pavfaQdM/fXo8YEBM7ob3HXbrv/IxkVu3N5pfkh9zmf6Sgymd91BDCmG9eYxAdy8HGPUUALo/yOWaOuGMbMaMF1bauyWQQhqDWtxNFXBaKZqn9JmkKx/XwJQJ5SqUQE9hrNdkdvmSrSL85NHLlNB4hhvJSOjBEah5jJ6lIowIDAQAB";
        public const string ContentPath = "files/app_2_0";

        private readonly Dictionary<string, byte[]> files = new Dictionary<string, byte[]>();

        public string ContentUrl => Url + ContentPath;

        public ContentServer(int port = 0) : base(port) { }

        // A content folder: content.json (an UpdateModel), appversions.json and the news images (*.png).
        public void Load(string folder)
        {
            Publish(File.ReadAllText(Path.Combine(folder, "content.json")));
            var apps = Path.Combine(folder, "appversions.json");
            if (File.Exists(apps))
            {
                Put("appversions.txt", File.ReadAllBytes(apps));
            }
            foreach (var image in Directory.GetFiles(folder, "*.png"))
            {
                Put(Path.GetFileName(image), File.ReadAllBytes(image));
            }
        }

        // Publishes the model; version.txt gives version, or else the model's own version. Returns data.txt.
        public string Publish(string updateJson, string version = null)
        {
            var data = Prepare(updateJson);
            var item = new DevPrdtVersionItem
            {
                version = version ?? JsonConvert.DeserializeObject<UpdateModel>(updateJson).version,
                size = (data.Length / 1024 + 1) + " KB",
                timecreated = DateTime.Now.ToUnixDate()
            };
            Put("data.txt", Encoding.UTF8.GetBytes(data));
            Put("version.txt", Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(item)));
            return data;
        }

        public static string Prepare(string updateJson)
        {
            var security = SecurityHelper.Instance;
            var key = security.GenerateRandomKey(32);
            var rsa = security.DecodeX509PublicKey(PublicKey).ExportParameters(false);
            return JsonConvert.SerializeObject(new EncryptedDataModel
            {
                yW = security.EncryptRSA(key, rsa),
                jC = security.EncryptUpdateData(ZipHelper.Zip(updateJson), key.ToCharArray())
            });
        }

        public void Put(string name, byte[] content)
        {
            lock (files) files[name] = content;
        }

        protected override void Handle(HttpListenerContext ctx)
        {
            var path = ctx.Request.Url.AbsolutePath.TrimStart('/');
            byte[] content = null;
            if (path.StartsWith(ContentPath + "/"))
            {
                lock (files) files.TryGetValue(path.Substring(ContentPath.Length + 1), out content);
            }
            if (content == null)
            {
                Reply(ctx, 404, "text/plain", "not found");
                return;
            }
            Reply(ctx, 200, path.EndsWith(".txt") ? "text/plain" : "image/png", content);
        }
    }
}
