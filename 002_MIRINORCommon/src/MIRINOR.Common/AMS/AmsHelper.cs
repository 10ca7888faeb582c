/*
 * Validates a customer's date of birth and mobile number with the telco's AMS client, optionally
 * registers them, then checks an OTP and decrypts the Wi-Fi password the client returns. Both
 * public flows run their work inside AmsCall and get a new client from GetAMS on each call. The
 * UserRegistrationModel from the first step carries the provider and transid that the second step
 * needs. The password key is rebuilt from the transaction id, the OTP and a nearby calendar day,
 * and decrypting the user id with it proves the key is right.
 */
using System;
using MIRINOR.Common.Ams;
using MIRINOR.Common.Enums;
using MIRINOR.Common.Helpers;
using MIRINOR.Common.Model;

namespace MIRINOR.Common.AMS
{
    public class AmsHelper:AmsHelperBase
    {
        /// <summary>
        /// One shared instance; GetAMS creates a new client on every call.
        /// </summary>
        public static readonly AmsHelper Instance = new AmsHelper();

        /// <summary>
        /// Calls SetSelectedTelco before choosing, so this runs even when no client matches.
        /// </summary>
        protected override IAms GetAMS(TelcoEnum telco)
        {
            SetSelectedTelco(telco);
            switch (telco)
            {
                case TelcoEnum.M1:
                    return new M1AmsDOB();

                case TelcoEnum.Singtel:
                    return new SingtelAms();

                case TelcoEnum.StarHub:
                    return new StarhubAms();

                case TelcoEnum.SIMBA:
                    return new SIMBAAms();

                case TelcoEnum.MyRepublic:
                    return new MyRepublicAms();
            }

            // Reached for TelcoEnum.None or any value without a case.
            return null;
        }

        /// <summary>
        /// Returns the telcoEnum of the first default whose apiset matches exactly
        /// (case-sensitive), or TelcoEnum.None if no default matches.
        /// </summary>
        public TelcoEnum GetTelcoEnum(string apiset)
        {
            foreach (var d in ESSAOperatorDefaultItem.GetDefaults())
            {
                if (string.Equals(d.apiset, apiset))
                {
                    return d.telcoEnum;
                }
            }
            return TelcoEnum.None;
        }


        public UserRegistrationModel ValidateAndRegisterAccount(DateTime dob, string mobile, TelcoEnum provider, bool autoregister)
        {
            return AmsCall<UserRegistrationModel>(() => {

                var ams = GetAMS(provider);
                var acct = ams.ValidateExistAccount(dob, mobile);
                // Stamps the provider onto the result so ValidateOTPAndGetWifiConfig can later
                // pick the same client.
                acct.provider = provider;
                // A new user is registered only when autoregister is set; otherwise the
                // unregistered result goes back to the caller.
                if (acct.revStatusCode == AmsStatusCode.USER_NEW && autoregister)
                {
                    acct = ams.RegisterUser(acct);
                }
                return acct;

            });

        }

        /// <summary>
        /// The key is hex(day) + transid + hex(OTP); it returns "" when no tried day decrypts the
        /// user id back to wifi.userid.
        /// </summary>
        protected string RetrieveDecryptionKey(WifiConfigModel wifi, string transid, string otp)
        {
            // Int32.Parse throws on a non-numeric OTP; for example "123456" becomes "1E240", and a
            // six-digit OTP always fits in five hex digits.
            var h_otp = Int32.Parse(otp).ToString("X5");
            var k_otp = transid + h_otp;

            var ctime = DateTime.Now;
            // The local date as a day-month number, for example 25 December gives 2512 and then
            // "9D0"; 3112 is the largest and still takes three hex digits.
            var day = Int32.Parse(ctime.ToString("ddMM"));
            var hdate = day.ToString("X3");

            var tKey = hdate + k_otp;

            var userid = SecurityHelper.Instance.Decrypt(tKey, wifi.enc_userid, wifi.enc_userid_tag, wifi.enc_userid_nonce);

            // A matching decrypted user id is the only check that the guessed day is right.
            if (userid != wifi.userid)
            {
                //try yesterday
                ctime = DateTime.Now.AddDays(-1);
                day = Int32.Parse(ctime.ToString("ddMM"));
                hdate = day.ToString("X3");

                tKey = hdate + k_otp;

                userid = SecurityHelper.Instance.Decrypt(tKey, wifi.enc_userid, wifi.enc_userid_tag, wifi.enc_userid_nonce);

                if (userid != wifi.userid)
                {
                    //try tommorow
                    ctime = DateTime.Now.AddDays(1);
                    day = Int32.Parse(ctime.ToString("ddMM"));
                    hdate = day.ToString("X3");

                    tKey = hdate + k_otp;

                    userid = SecurityHelper.Instance.Decrypt(tKey, wifi.enc_userid, wifi.enc_userid_tag, wifi.enc_userid_nonce);

                    // Today, yesterday and tomorrow all failed, so the caller treats the empty
                    // string as OTP_CANNOT_DECRYPT.
                    if (userid != wifi.userid)
                    {
                        return "";

                    }
                }
            }

            return tKey;
        }

        public WifiConfigModel ValidateOTPAndGetWifiConfig(UserRegistrationModel registration, string otp)
        {
            return AmsCall<WifiConfigModel>(() =>
            {
                var ams = GetAMS(registration.provider);
                var wifi = ams.ValidateOTP(registration, otp);
                // Any other status from the client is returned unchanged, without decryption.
                if (wifi.status == AmsStatusCode.OTP_VALIDATE_SUCCESS)
                {
                    var key = RetrieveDecryptionKey(wifi, registration.transid, otp);
                    if (string.IsNullOrEmpty(key))
                    {
                        wifi.status = AmsStatusCode.OTP_CANNOT_DECRYPT;
                        return wifi;
                    }
                    var password = SecurityHelper.Instance.Decrypt(key, wifi.enc_password, wifi.enc_password_tag, wifi.enc_password_nonce);
                    wifi.password = password;
                    wifi.status = AmsStatusCode.WIFICONFIG_VALID;
                }
                return wifi;
            });
        }

    }
}
