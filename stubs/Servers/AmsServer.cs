// Stand-in for the operators' account servers (AMS): the ESSA r12 API of M1, Singtel, StarHub and
// MyRepublic, and SIMBA's API, as shared/ams-protocol.md and SIMBAAms describe them. It keeps its
// own accounts, issues success codes and OTPs, "sends" each OTP as an SMS (printed and kept in
// SentSms) and encrypts the credentials with AES-CCM under the key AmsHelper rebuilds.
using System.Net;
using System.Security.Cryptography;
using System.Text;
using MIRINOR.Common.Enums;
using Newtonsoft.Json.Linq;

namespace MIRINOR.Stubs.Servers
{
    public class AmsServer : StubHttpServer
    {
        public class Account
        {
            public string Dob, Mobile, UserId, Password, SuccessCode, Otp;
        }

        public record Sms(string From, string To, string Text);

        private readonly Dictionary<string, Account> accounts = new Dictionary<string, Account>();
        public List<Sms> SentSms { get; } = new List<Sms>();

        public AmsServer(int port = 0) : base(port) { }

        public Account Find(string dob, string mobile)
        {
            lock (accounts) return accounts.TryGetValue(dob + "|" + mobile, out var a) ? a : null;
        }

        public string LastOtp(string mobile)
        {
            lock (SentSms) return SentSms.LastOrDefault(s => s.To == mobile) is Sms sms ? Digits(sms.Text) : null;
        }

        private static string Digits(string text)
        {
            var i = text.IndexOf("(OTP) is ") + 9;
            return text.Substring(i, 6);
        }

        private static string RandomText(int length, string alphabet)
        {
            return new string(Enumerable.Range(0, length).Select(_ => alphabet[RandomNumberGenerator.GetInt32(alphabet.Length)]).ToArray());
        }

        private Account Create(string dob, string mobile)
        {
            var account = new Account
            {
                Dob = dob,
                Mobile = mobile,
                UserId = "wsg" + RandomText(9, "abcdefghijklmnopqrstuvwxyz0123456789") + "@wsg",
                Password = RandomText(12, "ABCDEFGHJKLMNPQRSTUVWXYZabcdefghijkmnpqrstuvwxyz23456789")
            };
            lock (accounts) accounts[dob + "|" + mobile] = account;
            return account;
        }

        private void SendOtp(Account account)
        {
            // One success code a registration: a resent OTP keeps it, a validated one ends it.
            account.SuccessCode ??= RandomText(10, "0123456789ABCDEF");
            account.Otp = RandomNumberGenerator.GetInt32(1000000).ToString("D6");
            var sms = new Sms(OperatorNumbers.contactNumbers[0], account.Mobile,
                "Your Wireless@SG One-Time Password (OTP) is " + account.Otp + ". It is valid for 5 minutes.");
            lock (SentSms) SentSms.Add(sms);
            Console.WriteLine("SMS from " + sms.From + " to " + sms.To + ": " + sms.Text);
        }

        // AES-CCM, 16-byte tag, no associated data; key = hex(ddMM, 3 digits) + tid + hex(otp, 5 digits).
        public static (string ciphertext, string tag) Encrypt(string plain, string tid, string otp, string nonceText)
        {
            var key = Convert.FromHexString(int.Parse(DateTime.Now.ToString("ddMM")).ToString("X3") + tid + int.Parse(otp).ToString("X5"));
            var data = Encoding.UTF8.GetBytes(plain);
            var cipher = new byte[data.Length];
            var tag = new byte[16];
            using (var ccm = new AesCcm(key))
            {
                ccm.Encrypt(Encoding.ASCII.GetBytes(nonceText).Take(12).ToArray(), data, cipher, tag);
            }
            return (Convert.ToHexString(cipher), Convert.ToHexString(tag));
        }

        protected override void Handle(HttpListenerContext ctx)
        {
            var path = ctx.Request.Url.AbsolutePath;
            if (path.EndsWith("/essa_r12"))
            {
                Essa(ctx);
            }
            else if (ctx.Request.HttpMethod == "POST" && path.StartsWith("/account/") || path == "/config/")
            {
                Simba(ctx, path, JObject.Parse(ReadBody(ctx)));
            }
            else
            {
                Reply(ctx, 404, "text/plain", "not found");
            }
        }

        private void Essa(HttpListenerContext ctx)
        {
            var q = ctx.Request.QueryString;
            var api = q["api"];
            JObject body;
            int code;
            lock (accounts)
            {
                (code, body) = EssaCall(api, q["dob"], q["mobile"], q["otp"], q["success_code"], q["tid"]);
            }
            var reply = new JObject
            {
                ["api"] = api,
                ["version"] = "r12",
                ["status"] = new JObject { ["resultcode"] = code },
                ["body"] = body
            };
            Reply(ctx, 200, "application/json", reply.ToString());
        }

        private (int, JObject) EssaCall(string api, string dob, string mobile, string otp, string successCode, string tid)
        {
            if (string.IsNullOrEmpty(dob) || string.IsNullOrEmpty(mobile) || string.IsNullOrEmpty(tid))
            {
                return (1102, Message("Incomplete fields"));
            }
            var account = Find(dob, mobile);
            switch (api)
            {
                case "retrieve_user_r12x2a":
                case "create_user_r12x1a":
                    if (account == null)
                    {
                        if (api == "retrieve_user_r12x2a")
                        {
                            return (1104, Message("Date of birth and mobile do not exist"));
                        }
                        account = Create(dob, mobile);
                    }
                    SendOtp(account);
                    return (1100, new JObject { ["success_code"] = account.SuccessCode });
                case "retrieve_user_r12x2b":
                case "create_user_r12x1b":
                    var (error, message) = CheckOtp(account, otp, successCode);
                    if (error != 0)
                    {
                        return (error, Message(message));
                    }
                    var iv = RandomText(16, "abcdefghijklmnopqrstuvwxyz0123456789");
                    var user = Encrypt(account.UserId, tid, otp, iv);
                    var pass = Encrypt(account.Password, tid, otp, iv);
                    return (1100, new JObject
                    {
                        ["userid"] = account.UserId,
                        ["enc_userid"] = user.ciphertext,
                        ["tag_userid"] = user.tag,
                        ["enc_password"] = pass.ciphertext,
                        ["tag_password"] = pass.tag,
                        ["iv"] = iv
                    });
                default:
                    return (1101, Message("Unknown api " + api));
            }
        }

        private static (int, string) CheckOtp(Account account, string otp, string successCode)
        {
            if (account == null || account.SuccessCode == null || account.SuccessCode != successCode)
            {
                return (1103, "Invalid success code");
            }
            if (account.Otp != otp)
            {
                return (1105, "Invalid OTP");
            }
            account.Otp = null;
            account.SuccessCode = null;
            return (0, null);
        }

        private static JObject Message(string message)
        {
            return new JObject { ["message"] = message };
        }

        private void Simba(HttpListenerContext ctx, string path, JObject req)
        {
            var dob = (string)req["birth_date"];
            var mobile = (string)req["mobile_number"];
            JObject reply;
            lock (accounts)
            {
                var account = dob == null ? null : Find(dob, mobile);
                switch (path)
                {
                    case "/account/password/retrieve/":
                    case "/account/register/":
                        if (account == null)
                        {
                            if (path == "/account/password/retrieve/")
                            {
                                SimbaError(ctx, 404, 1104, "Account does not exist");
                                return;
                            }
                            account = Create(dob, mobile);
                        }
                        SendOtp(account);
                        reply = new JObject { ["status_code"] = "1100", ["success_code"] = account.SuccessCode };
                        break;
                    case "/account/password/reset/authenticate/":
                    case "/account/register/authenticate/":
                        var otp = (string)req["otp"];
                        var (error, message) = CheckOtp(account, otp, (string)req["success_code"]);
                        if (error != 0)
                        {
                            SimbaError(ctx, 400, error, message);
                            return;
                        }
                        var tid = (string)req["transaction_id"];
                        reply = new JObject
                        {
                            ["status_code"] = "1100",
                            ["username"] = account.UserId,
                            ["encrypted_username"] = SimbaCipher(account.UserId, tid, otp),
                            ["encrypted_password"] = SimbaCipher(account.Password, tid, otp)
                        };
                        break;
                    default:
                        account = accounts.Values.FirstOrDefault(a => a.UserId == (string)req["username"] && a.Password == (string)req["password"]);
                        if (account == null)
                        {
                            SimbaError(ctx, 401, 1106, "Invalid credentials");
                            return;
                        }
                        Reply(ctx, 200, "application/x-apple-aspen-config", Profile(account));
                        return;
                }
            }
            Reply(ctx, 200, "application/json", reply.ToString());
        }

        private static JObject SimbaCipher(string plain, string tid, string otp)
        {
            var nonce = RandomText(12, "abcdefghijklmnopqrstuvwxyz0123456789");
            var (ciphertext, tag) = Encrypt(plain, tid, otp, nonce);
            return new JObject { ["ciphertext"] = ciphertext, ["tag"] = tag, ["nonce"] = nonce };
        }

        private static void SimbaError(HttpListenerContext ctx, int status, int code, string message)
        {
            var reply = new JObject { ["detail"] = new JObject { ["status_code"] = code.ToString(), ["status_message"] = message } };
            Reply(ctx, status, "application/json", reply.ToString());
        }

        // The Wi-Fi profile (an Apple configuration profile) for the account's credentials.
        public static string Profile(Account account)
        {
            // Unlike an Apple configuration profile, which wraps its payloads in a top-level
            // payload of type Configuration with a PayloadContent array, and gives each payload a
            // PayloadIdentifier, PayloadUUID and PayloadVersion, this one is a single
            // com.apple.wifi.managed dictionary holding only the SSID and the EAP user name and
            // password.
            return "<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n<plist version=\"1.0\"><dict>\n" +
                "<key>PayloadType</key><string>com.apple.wifi.managed</string>\n" +
                "<key>SSID_STR</key><string>Wireless@SGx</string>\n" +
                "<key>EAPClientConfiguration</key><dict>\n" +
                "<key>UserName</key><string>" + SecurityElement(account.UserId) + "</string>\n" +
                "<key>UserPassword</key><string>" + SecurityElement(account.Password) + "</string>\n" +
                "</dict>\n</dict></plist>\n";
        }

        private static string SecurityElement(string s) => System.Security.SecurityElement.Escape(s);
    }
}
