using System;
using System.Threading.Tasks;

using MIRINOR.Common.Model;
using MIRINOR.Common.Enums;
using MIRINOR.Common.Helpers;
using MIRINOR.Common.AMS;

namespace MIRINOR.Common.Service
{
    /// <summary>
    /// A static facade over AmsHelper.Instance and Validator; every member is static.
    /// </summary>
    public class ServiceLayer
    {
        public ServiceLayer()
        {
        }

        //Requests an OTP for the user with the nric and MobileNo
        public static async Task<UserRegistrationModel> GetOTPForUser(string nric, string mobile, TelcoEnum provider, bool autoregister)
        {
            // These async methods contain no await. The AmsHelper call runs synchronously on the
            // caller's thread and its result comes back in an already completed Task, so awaiting
            // does not move the work off that thread.
            var registration = AmsHelper.Instance.ValidateAndRegisterAccount(nric, mobile, provider, autoregister);
            return registration;
        }

        //Requests an OTP for the user with the dateOfBirth and MobileNo
        public static async Task<UserRegistrationModel> GetOTPForUser(DateTime dob, string mobile, TelcoEnum provider, bool autoregister)
        {
            // Same flow as the NRIC overload, keyed by date of birth instead.
            var registration = AmsHelper.Instance.ValidateAndRegisterAccount(dob, mobile, provider, autoregister);
            return registration;
        }

        public static async Task<UserRegistrationModel> ResendOTP(UserRegistrationModel model)
        {
            // Runs synchronously like the methods above; model is the one returned by
            // GetOTPForUser.
            return AmsHelper.Instance.ResendOTP(model);
        }

        //Takes userRegistraionModel (from the getOTPForUser method) and user entered OTP
        public static async Task<WifiConfigModel> ValidateOTPAndGetWifiConfig(UserRegistrationModel model, string otp)
        {
            // model must come from GetOTPForUser or ResendOTP for the same user; otp is the code
            // the user entered.
            var wifi = AmsHelper.Instance.ValidateOTPAndGetWifiConfig(model, otp);
            return wifi;
        }

        public static string GetOperatorTermsUrl(TelcoEnum provider)
        {
            return AmsHelper.Instance.GetOperatorTermsUrl(provider);
        }

        //Call this function from ViewModel to use the NRIC Validation Helper
        public static bool IsNricValid(string nric)
        {
            return Validator.IsNricValid(nric);
        }

        //Convenience method to validate registration page fields
        public static string validateRegistrationFields(DateTime date, string mobile1, string mobile2, TelcoEnum provider)
        {
            return Validator.validateRegistrationFields(date, mobile1, mobile2, provider);
        }
    
        /// <summary>
        /// Convenience method to validate registration page fields
        /// </summary>
        /// <param name="nric">nric to be validated</param>
        /// <param name="mobile1">mobile to be validated</param>
        /// <param name="mobile2">Second mobile number to be validated</param>
        /// <param name="provider">Telco provider</param>
        /// <returns></returns>
        public static string validateRegistrationFields(string nric, string mobile1, string mobile2, TelcoEnum provider)
        {
            return Validator.validateRegistrationFields(nric, mobile1, mobile2, provider);
        }

        //Convenience method to validate the FIN
        public static bool IsFinValid(string fin)
        {
            return Validator.IsFinValid(fin);
        }

        public static bool validateGovEmail(string email)
        {
            return Validator.validateGovEmail(email);
        }

        public static bool validatePassPhrase(string passphrase)
        {
            return Validator.validatePassPhrase(passphrase);
        }

        #region IOS Profile
        //retrieve iOS profile url passed to the webbrowser
       public static string GetIOSProfileUrl(WifiConfigModel wifi, UserRegistrationModel model)
       {
           // Needs both the Wi-Fi config from ValidateOTPAndGetWifiConfig and the registration
           // model.
           return AmsHelper.Instance.GetIOSProfileUrl(wifi, model);
       }


        #endregion
    }
}
