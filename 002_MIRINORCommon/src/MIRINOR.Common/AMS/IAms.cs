/*
 * Declares an operator account service whose signatures chain together: registration models go
 * into OTP validation, and the WifiConfigModel it returns is passed with the registration to
 * GetIOSProfileUrl.
 */
using System;
using MIRINOR.Common.Model;

namespace MIRINOR.Common.AMS
{
    public interface IAms
    {
        UserRegistrationModel ValidateExistAccount(string nric_or_dob, string mobile);

        /// <summary>
        /// Overload that takes the date as a DateTime instead of the string form.
        /// </summary>
        UserRegistrationModel ValidateExistAccount(DateTime dob, string mobile);

        UserRegistrationModel RegisterUser(UserRegistrationModel model);

        WifiConfigModel ValidateOTP(UserRegistrationModel registration, string otp);

        UserRegistrationModel ResendOTP(UserRegistrationModel registration);

        string GetIOSProfileUrl(WifiConfigModel wifi, UserRegistrationModel model);

        string GetOperatorTermsUrl();
    }
}
