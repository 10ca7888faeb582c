// Stand-in for the hosts the diagnostics report to and measure: FormSG's e-mail submission API
// (DiagnosticsManager.FORMSSG_URL), the Google Form (GFORMS_URL) and the 1 MB speed-test file
// (DiagnosticsManager.urlpath). It reads each submission, keeps the diagnostics it carries and
// answers FormSG's way with a new submissionId. It prints each submission it receives.
using System.Net;
using System.Security.Cryptography;
using System.Web;
using MIRINOR.Common.Manager;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace MIRINOR.Stubs.Servers
{
    public class DiagnosticsServer : StubHttpServer
    {
        public record Submission(string Form, string Id, Dictionary<string, string> Info);

        private const string FormId = "5bee55c4ccecca000fd23ac3";
        private readonly byte[] speedTestFile = RandomNumberGenerator.GetBytes(1024 * 1024);

        public List<Submission> Submissions { get; } = new List<Submission>();

        public string FormSgUrl => Url + "api/v3/forms/" + FormId + "/submissions/email?captchaResponse=null";
        public string GoogleFormUrl => Url + "forms/d/e/" + FormId + "/formResponse";
        public string SpeedTestUrl => Url + "file1mb.png";

        public DiagnosticsServer(int port = 0) : base(port) { }

        protected override void Handle(HttpListenerContext ctx)
        {
            var path = ctx.Request.Url.AbsolutePath;
            if (ctx.Request.HttpMethod == "GET" && path == "/file1mb.png")
            {
                Reply(ctx, 200, "image/png", speedTestFile);
            }
            else if (ctx.Request.HttpMethod == "POST" && path == "/api/v3/forms/" + FormId + "/submissions/email")
            {
                var body = FormPart(ReadBody(ctx), ctx.Request.ContentType, DiagnosticsManager.FORMSSG_BODY_KEY);
                var answer = body == null ? null : (string)JObject.Parse(body)["responses"]?[0]?["answer"];
                if (answer == null)
                {
                    Reply(ctx, 400, "application/json", "{\"message\":\"Invalid submission\"}");
                    return;
                }
                var id = Keep("FormSG", answer);
                Reply(ctx, 200, "application/json", new JObject { ["message"] = "Form submission successful.", ["submissionId"] = id }.ToString());
            }
            else if (ctx.Request.HttpMethod == "POST" && path == "/forms/d/e/" + FormId + "/formResponse")
            {
                var answer = HttpUtility.ParseQueryString(ReadBody(ctx))[DiagnosticsManager.GFORMS_ELE_NAME];
                if (answer == null)
                {
                    Reply(ctx, 400, "text/html", "<html><body>Bad request</body></html>");
                    return;
                }
                Keep("Google", answer);
                Reply(ctx, 200, "text/html", "<html><body>Your response has been recorded.</body></html>");
            }
            else
            {
                Reply(ctx, 404, "text/plain", "not found");
            }
        }

        private string Keep(string form, string answer)
        {
            var id = Convert.ToHexString(RandomNumberGenerator.GetBytes(12)).ToLower();
            lock (Submissions) Submissions.Add(new Submission(form, id, JsonConvert.DeserializeObject<Dictionary<string, string>>(answer)));
            Console.WriteLine(form + " submission " + id + ":\n" + answer);
            return id;
        }

        // The value of the multipart/form-data part with the given name.
        private static string FormPart(string body, string contentType, string name)
        {
            var boundary = contentType?.Split("boundary=").Skip(1).FirstOrDefault();
            if (boundary == null)
            {
                return null;
            }
            foreach (var part in body.Split("--" + boundary.Trim('"')))
            {
                var split = part.IndexOf("\r\n\r\n");
                if (split > 0 && part.Substring(0, split).Contains("name=\"" + name + "\""))
                {
                    return part.Substring(split + 4).TrimEnd('\r', '\n');
                }
            }
            return null;
        }
    }
}
