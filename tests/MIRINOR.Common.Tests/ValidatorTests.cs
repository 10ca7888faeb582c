/*
 * Checks the input rules behind registration: identity number check letters, mobile and email
 * formats, passphrase strength, date-of-birth limits, and the codes that registration field checks
 * return. It also checks encryption of Wi-Fi profiles and of app or device data. Only the last
 * test registers TestPlatform, before it uses the device-key methods.
 */
using MIRINOR.Common.AMS;
using MIRINOR.Common.Enums;
using MIRINOR.Common.Helpers;
using MIRINOR.Common.Model;
using MIRINOR.Common.Service;
using Xunit;

namespace MIRINOR.Common.Tests
{
    public class ValidatorTests
    {
        [Fact]
        public void NricAndFinChecksums()
        {
            // The last letter is a check letter over the digits and depends on the first letter,
            // so S and T take different letters for the same digits. An F number fails as an NRIC
            // and an S number fails as a FIN. A non-digit in the middle or a missing letter also
            // fails.
            Assert.True(ServiceLayer.IsNricValid("S1234567D"));
            Assert.True(ServiceLayer.IsNricValid("T1234567J"));
            Assert.True(ServiceLayer.IsFinValid("F1234567N"));
            Assert.True(ServiceLayer.IsFinValid("G1234567X"));
            Assert.False(ServiceLayer.IsNricValid("S1234567A"));
            Assert.False(ServiceLayer.IsNricValid("F1234567N"));
            Assert.False(ServiceLayer.IsFinValid("S1234567D"));
            Assert.False(ServiceLayer.IsNricValid("S123A567D"));
            Assert.False(ServiceLayer.IsNricValid("S12345678"));
            Assert.False(ServiceLayer.IsFinValid(""));
        }

        [Fact]
        public void MobileEmailAndGovEmail()
        {
            // Eight digits starting with 8 or 9 pass. A number starting with 6, a seven-digit
            // number or a non-digit first character fails.
            Assert.True(Validator.IsMobileValid("91234567"));
            Assert.True(Validator.IsMobileValid("81234567"));
            Assert.False(Validator.IsMobileValid("61234567"));
            Assert.False(Validator.IsMobileValid("9123456"));
            Assert.False(Validator.IsMobileValid("|1234567"));
            // Loose mode needs text on both sides of an '@'. Strict mode also rejects a second '@'
            // and a domain with no dot.
            Assert.True(Validator.isEmailValid("a@b"));
            Assert.False(Validator.isEmailValid("ab"));
            Assert.False(Validator.isEmailValid("a@"));
            Assert.True(Validator.isEmailValid("a@do.jp", true));
            Assert.False(Validator.isEmailValid("a@b@c.jp", true));
            Assert.False(Validator.isEmailValid("a@domain", true));
            // Only addresses whose domain ends in gov.sg pass. gov.sg earlier in the domain, or as
            // the tail of a longer label, fails.
            Assert.True(ServiceLayer.validateGovEmail("tan_ah_kow@tech.gov.sg"));
            Assert.False(ServiceLayer.validateGovEmail("tan@gmail.com"));
            Assert.False(ServiceLayer.validateGovEmail("tan@gov.sg.com"));
            Assert.False(ServiceLayer.validateGovEmail("tan@notgov.sg"));
            Assert.True(Validator.validateMaxAndMinNSN("91234567", 8, 8));
            Assert.False(Validator.validateMaxAndMinNSN("9123456", 8, 8));
        }

        [Fact]
        public void PassphraseNeedsEightCharactersWithADigitAndALetter()
        {
            // A passphrase needs at least eight characters with both a letter and a digit. Seven
            // characters fail, and so do all letters or all digits.
            Assert.True(ServiceLayer.validatePassPhrase("abcd1234"));
            Assert.False(ServiceLayer.validatePassPhrase("abc1234"));
            Assert.False(ServiceLayer.validatePassPhrase("abcdefgh"));
            Assert.False(ServiceLayer.validatePassPhrase("12345678"));
        }

        [Fact]
        public void DateOfBirthRules()
        {
            Assert.True(Validator.IsYearOfBirthValid("1990"));
            Assert.False(Validator.IsYearOfBirthValid("1901"));
            Assert.False(Validator.IsYearOfBirthValid("19x0"));
            // An impossible day such as 30 February gives DateTime.MinValue instead of throwing.
            Assert.Equal(new DateTime(1990, 2, 28), Validator.validateDOBFromInputFieldValues("28", "2", "1990"));
            Assert.Equal(DateTime.MinValue, Validator.validateDOBFromInputFieldValues("30", "2", "1990"));
            // null means the date passes. A future date, or one 101 years back, returns the
            // invalid-date code.
            Assert.Null(Validator.validateDOBWithRules(new DateTime(1990, 1, 1)));
            Assert.Equal(AmsStatusCode.STR_INVALID_DOB, Validator.validateDOBWithRules(DateTime.Now.AddDays(1)));
            Assert.Equal(AmsStatusCode.STR_INVALID_DOB, Validator.validateDOBWithRules(DateTime.Now.AddYears(-101)));
        }

        [Fact]
        public void RegistrationFieldsByDateOfBirthAndByNric()
        {
            var dob = new DateTime(1990, 1, 1);
            // An empty string means every field passed. Each later case breaks one field and shows
            // the code returned for it. Blank mobiles give the invalid-mobile code, not the
            // mismatch code.
            Assert.Equal("", ServiceLayer.validateRegistrationFields(dob, "91234567", "91234567", TelcoEnum.M1));
            Assert.Equal(AmsStatusCode.STR_DOB_INVALID, ServiceLayer.validateRegistrationFields(DateTime.Now.AddDays(1), "91234567", "91234567", TelcoEnum.M1));
            Assert.Equal(AmsStatusCode.STR_INVALID_MOBILE, ServiceLayer.validateRegistrationFields(dob, " ", " ", TelcoEnum.M1));
            Assert.Equal(AmsStatusCode.STR_MOBILES_DONT_MATCH, ServiceLayer.validateRegistrationFields(dob, "91234567", "91234568", TelcoEnum.M1));
            Assert.Equal(AmsStatusCode.STR_NO_PROVIDER, ServiceLayer.validateRegistrationFields(dob, "91234567", "91234567", TelcoEnum.None));

            // This overload accepts mobiles with the +65 country code. A valid FIN works in place
            // of an NRIC and reaches the mobile check, where a number starting with 7 fails.
            Assert.Equal("", ServiceLayer.validateRegistrationFields("S1234567D", "+6591234567", "+6591234567", TelcoEnum.Singtel));
            Assert.Equal(AmsStatusCode.STR_MOBILES_DONT_MATCH, ServiceLayer.validateRegistrationFields("S1234567D", "91234567", "81234567", TelcoEnum.Singtel));
            Assert.Equal(AmsStatusCode.STR_NO_PROVIDER, ServiceLayer.validateRegistrationFields("S1234567D", "91234567", "91234567", TelcoEnum.None));
            Assert.Equal(AmsStatusCode.STR_INVALID_NRIC, ServiceLayer.validateRegistrationFields("S1234567A", "91234567", "91234567", TelcoEnum.Singtel));
            Assert.Equal(AmsStatusCode.STR_INVALID_MOBILE, ServiceLayer.validateRegistrationFields("F1234567N", "71234567", "71234567", TelcoEnum.Singtel));
        }

        [Fact]
        public void WifiConfigOpensWithItsPassphraseOnly()
        {
            var config = new RemoteWifiConfig { username = "wsg1234@wsg", password = "s3cret" };
            var enc = SecurityHelper.Instance.EncryptWifiConfig(config, "abcd1234".ToCharArray());
            var again = SecurityHelper.Instance.EncryptWifiConfig(config, "abcd1234");
            // The same profile and passphrase give different leading bytes, so equal profiles
            // cannot be spotted by comparing outputs. Both the char-array and string passphrase
            // overloads decrypt.
            Assert.NotEqual(Convert.FromBase64String(enc).Take(28), Convert.FromBase64String(again).Take(28)); // a salt and nonce of its own
            Assert.Equal(config.password, SecurityHelper.Instance.DecryptWifiConfig(again, "abcd1234").password);
            var back = SecurityHelper.Instance.DecryptWifiConfig(enc, "abcd1234");
            Assert.Equal(config.username, back.username);
            Assert.Equal(config.password, back.password);
            // A wrong passphrase gives null rather than an exception.
            Assert.Null(SecurityHelper.Instance.DecryptWifiConfig(enc, "abcd1235"));
        }

        [Fact]
        public void AppAndDeviceKeysEncryptBothWays()
        {
            TestPlatform.Register();
            // The two pairs are not interchangeable: their outputs differ, and Decrypt throws on
            // EnCrypt output.
            var enc = SecurityHelper.Instance.Encrypt("YOUR_STARHUB_API_PASSWORD");
            Assert.Equal("YOUR_STARHUB_API_PASSWORD", SecurityHelper.Instance.Decrypt(enc));
            var devEnc = SecurityHelper.Instance.EnCrypt("settings");
            Assert.NotEqual(enc, devEnc);
            Assert.Equal("settings", SecurityHelper.Instance.DeCrypt(devEnc));
            Assert.ThrowsAny<Exception>(() => SecurityHelper.Instance.Decrypt(devEnc));
        }
    }
}
