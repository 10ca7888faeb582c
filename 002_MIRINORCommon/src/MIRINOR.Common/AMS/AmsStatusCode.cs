/*
 * Holds the shared status codes and user-facing messages for the AMS flows, plus SetError, which
 * writes an error onto a UserRegistrationModel. String codes are the raw codes telco services
 * return, and their length tells the step apart: three characters for account checks, four for
 * registration and five for OTP. Integer codes are this app's own outcomes, set on revStatusCode
 * or on the Wi-Fi config status. None of the fields are readonly, so assigning one changes it for
 * every caller.
 */
using MIRINOR.Common.Model;

namespace MIRINOR.Common.AMS
{
    /// <summary>
    /// Some string codes share a value across telco groups, such as "002", "100", "200", "1100" and
    /// "1104", so a code only has meaning next to the telco that returned it.
    /// </summary>
    public class AmsStatusCode
    {
        //M1 TNG
        public static string NO_TRANSACTION_MODE = "000";
        public static string INCOMPLETE_FIELDS = "001";
        public static string INVALID_NRIC_MOBILE = "002";

        public static string REG_NO_TRANSACTION_MODE = "0000";
        public static string REG_INCOMPLETE_FIELDS = "0001";
        public static string REG_INVALID_PARAMS = "0002";
        public static string REG_EXCEED_TOTAL_ACCTS = "0003";
        public static string REG_ALREADY_EXISTS = "0004";

        public static string OTP_NO_TRANSACTION_MODE = "00000";
        public static string OTP_INVALID_OTP = "00001";
        public static string OTP_INVALID_NRIC_MOBILE = "00002";
        public static string OTP_INVALID_SUCCESS_CODE = "00003";
        public static string OTP_INCOMPLETE_FIELDS = "00004";
        public static string OTP_SUCCESS = "10000";

        public static string NRIC_MOBILE_NOT_EXIST = "100";
        public static string NRIC_MOBILE_EXIST = "200";

        public static string REGISTRATION_SUCCESS = "1000";

        public static string NRIC_MOBILE_NOT_EXIST_2 = "1104";
        public static string NRIC_MOBILE_EXIST_2 = "1100";
        public static string OTP_INVALID_OTP2 = "1105";
        public static string GENERIC_ERROR = "100000";
        //END

        public static int USER_EXISTS = 1;
        public static int USER_NEW = 2;
        public static int SERVICE_ERROR = 3;
        public static int NO_SESSION = 4;
        public static int NO_NETWORK = 5;

        /// <summary>
        /// SetError supplies this text for NO_SESSION, and STR_NO_NETWORK for NO_NETWORK.
        /// </summary>
        public static string STR_NO_SESSION = "We could not get a session from the provider. Please contact the Wireless@SG provider for assistance.";
        public static string STR_NO_NETWORK = "Sorry there was a network error. Please check your connection and try again later.";

        public static string STR_INVALID_MOBILE = "Please enter a valid Mobile Number.";
        public static string STR_INVALID_NRIC = "You have entered an invalid nric number.";
        public static string STR_INVALID_DOB = "Please enter a valid date of birth.";
        public static string STR_MOBILES_DONT_MATCH = "The mobile numbers do not match. Please confirm your mobile number.";
        public static string STR_NO_PROVIDER = "Please select a service provider.";

        public static string STR_NO_TRANSACTION_MODE = "No Transaction Mode.";
        public static string STR_INCOMPLETE_FIELDS = "You did not submit all the fields to the web service.";
        public static string STR_INVALID_NRIC_MOBILE = "You submitted an invalid nric or mobile number";
        /// <summary>
        /// States that an OTP has six digits, which matches AmsHelper encoding it as five hex
        /// digits.
        /// </summary>
        public static string STR_OTP_SIX_DIGITS = "OTP should only consist of 6 digits(including leading zeros)";
        public static string STR_EXCEED_MAX_TRIES = "Exceed maximum retries. Please try again later.";
        public static string STR_DOB_INVALID = "You have selected an invalid date of birth";
        public static string STR_OTP_INVALID = "You have entered an invalid OTP. Please check and enter the correct OTP.";

        /// <summary>
        /// These go in the Wi-Fi config status and overlap numerically with
        /// USER_EXISTS..NO_NETWORK, so compare each only against its own field.
        /// </summary>
        public static int OTP_VALIDATE_INVALID = 0;
        public static int OTP_VALIDATE_SUCCESS = 1;
        /// <summary>
        /// Set by AmsHelper when OTP validation succeeds but no day from yesterday to tomorrow
        /// gives a key that recovers the user id.
        /// </summary>
        public static int OTP_CANNOT_DECRYPT = 2;

        /// <summary>
        /// The final status after the password has been decrypted and stored on the config.
        /// </summary>
        public static int WIFICONFIG_VALID = 10;

        /// <summary>
        /// Changes the model it is given in place and returns that same object.
        /// </summary>
        public static UserRegistrationModel SetError(UserRegistrationModel retModel, int errorcode)
        {
            retModel.revStatusCode = errorcode;
            // Clears any telco code so that only revStatusCode describes the error.
            retModel.statuscode = "";
            // Only NO_SESSION and NO_NETWORK get a message; for any other code statusmessage keeps
            // whatever it held before.
            if (errorcode == NO_SESSION)
            {
                retModel.statusmessage = STR_NO_SESSION;
            }
            if (errorcode == NO_NETWORK)
            {
                retModel.statusmessage = STR_NO_NETWORK;
            }
            return retModel;
        }

        #region Singtel

        public static string INVALID_DOB_MOBILE = "002";
        public static string DOB_MOBILE_NOT_EXIST = "100";
        public static string DOB_MOBILE_EXIST = "200";
        /// <summary>
        /// Singtel's rate-limit response, shown with STR_TOO_MANY_OTP_REQ.
        /// </summary>
        public static string DOB_MOBILE_TOO_MANY_OTP_REQ = "300";

        public static string STR_TOO_MANY_OTP_REQ = "Too many requests for your mobile number. Try again in 30 seconds.";
        public static string STR_INVALID_DOB_MOBILE = "You submitted an invalid Date Of Birth or mobile number";

        #endregion


        #region StarHub
        /// <summary>
        /// StarHub uses four-character codes for account checks, unlike the three-character codes
        /// of the other groups.
        /// </summary>
        public static string DOB_MOBILE_NOT_EXIST_2 = "1104";
        public static string INCOMPLETE_FIELDS_2 = "1102";
        public static string DOB_MOBILE_DUPLICATE_PAIR = "1103";
        public static string DOB_MOBILE_API_SUCCESS = "1100";
        public static string DOB_MOBILE_TOO_MANY_REQ_OTP = "1109";
        #endregion
    }
}
