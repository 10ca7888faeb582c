using MIRINOR.Common.AMS;
using MIRINOR.Common.Enums;
using MIRINOR.Common.Model;
using MIRINOR.Common.Service;
using MIRINOR.Stubs.Servers;
using Xunit;

namespace MIRINOR.Common.Tests
{
    public class AmsTests : IDisposable
    {
        /// <summary>
        /// Field initializers run before the constructor body, so the server is already listening
        /// and its Url is known when the constructor sets AmsUrl.
        /// </summary>
        private readonly AmsServer server = new AmsServer();
        private readonly TestPlatform platform = TestPlatform.Register();

        public AmsTests()
        {
            AmsHelperBase.AmsUrl = server.Url;
        }

        public void Dispose()
        {
            AmsHelperBase.AmsUrl = null;
            server.Dispose();
        }

        private void AssertCredentials(WifiConfigModel wifi, string dob, string mobile)
        {
            var account = server.Find(dob, mobile);
            Assert.Equal(AmsStatusCode.WIFICONFIG_VALID, wifi.status);
            Assert.Equal(account.UserId, wifi.userid);
            Assert.Equal(account.Password, wifi.password);
        }

        [Fact]
        public async Task NewAccountIsRegisteredAndItsOtpOpensTheCredentials()
        {
            // Auto-register on an unknown number: the result is expected to be USER_EXISTS with
            // isnew set, since this call itself registered the account.
            var reg = await ServiceLayer.GetOTPForUser(new DateTime(1990, 5, 17), "91234567", TelcoEnum.M1, true);
            Assert.Equal(AmsStatusCode.USER_EXISTS, reg.revStatusCode);
            Assert.True(reg.isnew);

            var wifi = await ServiceLayer.ValidateOTPAndGetWifiConfig(reg, server.LastOtp("91234567"));
            AssertCredentials(wifi, "17051990", "91234567");
        }

        [Fact]
        public async Task ExistingAccountIsRetrievedAndResentOtpIsTheOneThatCounts()
        {
            // Registering directly through AmsHelper first makes the later request find an
            // existing account, so isnew must come back false.
            AmsHelper.Instance.ValidateAndRegisterAccount(new DateTime(1985, 1, 2), "87654321", TelcoEnum.Singtel, true);
            var firstOtp = server.LastOtp("87654321");

            var reg = await ServiceLayer.GetOTPForUser(new DateTime(1985, 1, 2), "87654321", TelcoEnum.Singtel, false);
            Assert.Equal(AmsStatusCode.USER_EXISTS, reg.revStatusCode);
            Assert.False(reg.isnew);
            // The resend must issue a different OTP, and validation then uses the newest one.
            await ServiceLayer.ResendOTP(reg);
            Assert.NotEqual(firstOtp, server.LastOtp("87654321"));

            var wifi = await ServiceLayer.ValidateOTPAndGetWifiConfig(reg, server.LastOtp("87654321"));
            AssertCredentials(wifi, "02011985", "87654321");
        }

        [Fact]
        public async Task UnknownAccountWithoutAutoRegisterIsNewAndWrongOtpIsRefused()
        {
            // Without auto-register, an unknown ID gives USER_NEW and leaves no account on the
            // server.
            var reg = await ServiceLayer.GetOTPForUser("S1234567D", "98765432", TelcoEnum.StarHub, false);
            Assert.Equal(AmsStatusCode.USER_NEW, reg.revStatusCode);
            Assert.Null(server.Find("S1234567D", "98765432"));

            reg = await ServiceLayer.GetOTPForUser("S1234567D", "98765432", TelcoEnum.MyRepublic, true);
            var otp = server.LastOtp("98765432");
            // Adding 1 modulo 1000000 and padding to six digits always gives a different six-digit
            // code: "123456" becomes "123457", and "999999" wraps to "000000".
            var wrong = ((int.Parse(otp) + 1) % 1000000).ToString("D6");
            var wifi = await ServiceLayer.ValidateOTPAndGetWifiConfig(reg, wrong);
            Assert.Equal(AmsStatusCode.OTP_VALIDATE_INVALID, wifi.status);
            Assert.Equal(AmsStatusCode.OTP_INVALID_OTP2, wifi.retcode);

            // The correct OTP still succeeds after one wrong attempt.
            wifi = await ServiceLayer.ValidateOTPAndGetWifiConfig(reg, otp);
            AssertCredentials(wifi, "S1234567D", "98765432");
        }

        [Fact]
        public async Task SimbaRegistersRetrievesRefusesAWrongOtpAndWritesTheProfile()
        {
            // This telco's flow is checked end to end, including the iOS profile it writes.
            var reg = await ServiceLayer.GetOTPForUser(new DateTime(2000, 12, 31), "81112222", TelcoEnum.SIMBA, true);
            Assert.True(reg.isnew);
            var wifi = await ServiceLayer.ValidateOTPAndGetWifiConfig(reg, server.LastOtp("81112222"));
            AssertCredentials(wifi, "31122000", "81112222");

            var path = ServiceLayer.GetIOSProfileUrl(wifi, reg);
            // The profile is expected as a .mobileconfig file in Content under the test platform's
            // base path, with the password in its text.
            Assert.Equal(Path.Combine(platform.BasePath, "Content", "SIMBAConfig.mobileconfig"), path);
            Assert.Contains(wifi.password, File.ReadAllText(path));

            reg = await ServiceLayer.GetOTPForUser(new DateTime(2000, 12, 31), "81112222", TelcoEnum.SIMBA, false);
            Assert.Equal(AmsStatusCode.USER_EXISTS, reg.revStatusCode);
            Assert.False(reg.isnew);
            // Chooses "000000" unless that is the real OTP, and "000001" if it is, so the code
            // sent is always wrong.
            var refused = await ServiceLayer.ValidateOTPAndGetWifiConfig(reg, "000000" == server.LastOtp("81112222") ? "000001" : "000000");
            Assert.Equal(AmsStatusCode.OTP_VALIDATE_INVALID, refused.status);
        }

        [Fact]
        public async Task UnreachableServerGivesNoNetwork()
        {
            // FreePort stops its listener before returning, so nothing answers on that port and
            // the requests fail to connect.
            AmsHelperBase.AmsUrl = "http://127.0.0.1:" + StubHttpServer.FreePort() + "/";
            // Both telcos are tried, because the test expects the same NO_NETWORK code and message
            // from each.
            foreach (var telco in new[] { TelcoEnum.M1, TelcoEnum.SIMBA })
            {
                var reg = await ServiceLayer.GetOTPForUser(new DateTime(1990, 5, 17), "91234567", telco, true);
                Assert.Equal(AmsStatusCode.NO_NETWORK, reg.revStatusCode);
                Assert.Equal(AmsStatusCode.STR_NO_NETWORK, reg.statusmessage);
            }
        }

        [Fact]
        public void OperatorTermsAndTelcoNames()
        {
            Assert.Contains("myrepublic.net", ServiceLayer.GetOperatorTermsUrl(TelcoEnum.MyRepublic));
            Assert.Contains("Wireless-at-SG-Terms", ServiceLayer.GetOperatorTermsUrl(TelcoEnum.M1));
            // GetTelcoEnum maps an API set name to its telco, and a name it does not know gives
            // TelcoEnum.None.
            Assert.Equal(TelcoEnum.StarHub, AmsHelper.Instance.GetTelcoEnum("STARHUB_API_SET"));
            Assert.Equal(TelcoEnum.None, AmsHelper.Instance.GetTelcoEnum("NO_SUCH_SET"));
        }
    }
}
