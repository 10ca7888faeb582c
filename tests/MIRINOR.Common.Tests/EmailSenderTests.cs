/*
 * Encrypts a Wi-Fi profile, sends it through EmailSender to a local SMTP server and checks that it
 * arrives as the configuration.txt attachment. Sending again after that server has stopped must
 * return false.
 */
using MIRINOR.Common.Helpers;
using MIRINOR.Common.MailService;
using MIRINOR.Common.Model;
using Xunit;

namespace MIRINOR.Common.Tests
{
    public class EmailSenderTests
    {
        [Fact]
        public void ProfileIsSentAsConfigurationTxtAndAFailedSendIsFalse()
        {
            var enc = SecurityHelper.Instance.EncryptWifiConfig(new RemoteWifiConfig { username = "u1@wsg", password = "p1" }, "abcd1234".ToCharArray());
            using (var smtp = new SmtpServer())
            {
                EmailSender.Port = smtp.Port;
                Assert.True(EmailSender.SendEmail("tan@tech.gov.sg", enc));
                Assert.Equal(new[] { enc }, smtp.Attachments("configuration.txt"));
            }
            Assert.False(EmailSender.SendEmail("tan@tech.gov.sg", enc));
            // Puts the static port back so later tests are not aimed at the stopped server.
            EmailSender.Port = 25;
        }
    }
}
