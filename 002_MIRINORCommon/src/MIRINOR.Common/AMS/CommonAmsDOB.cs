/*
 * Registers or looks up a user by date of birth (or NRIC) and mobile over a JSON GET API, then
 * validates the OTP sent to that mobile to obtain encrypted Wi-Fi credentials. A first call,
 * ValidateExistAccount or RegisterUser, goes through RequestOTP and leaves success_code, isnew and
 * transid in the model. ValidateOTP must follow with that same model, so that it picks the
 * matching OTP API and echoes those values back. Network, HTTP and parsing failures are caught and
 * turned into status codes rather than thrown.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using MIRINOR.Common.Enums;
using MIRINOR.Common.Helpers;
using MIRINOR.Common.Model;
using MIRINOR.Common.Portable;
using Newtonsoft.Json.Linq;

namespace MIRINOR.Common.AMS
{
    /// <summary>
    /// ESSA r12 client shared by the operators that register by date of birth (or NRIC) and mobile.
    /// </summary>
    public abstract class CommonAmsDOB : IAms
    {
        /// <summary>
        /// The a APIs request an OTP, for an existing or a new user, and the matching b APIs
        /// validate it.
        /// </summary>
        public const string API_RETRIEVE = "retrieve_user_r12x2a";
        public const string API_CREATE = "create_user_r12x1a";
        public const string API_RETRIEVE_OTP = "retrieve_user_r12x2b";
        public const string API_CREATE_OTP = "create_user_r12x1b";

        public abstract String getApiPassword();

        public abstract String getOperatorUri();

        public abstract String getIOperatorTermsUrl();

        private JObject GetResponse(string api, string parameters)
        {
            // A shared AmsUrl overrides the subclass URI when it is set. A slash is added if
            // missing, so that essa_r12 joins correctly.
            var uri = AmsHelperBase.AmsUrl ?? getOperatorUri();
            if (!uri.EndsWith("/"))
            {
                uri += "/";
            }
            // The password text is appended as is, unescaped, after the escaped parameters. The
            // debug log leaves out both the parameters and the password.
            var url = uri + "essa_r12?api=" + api + parameters + getApiPassword();
            DebugLog.Log(uri + "essa_r12?api=" + api, DebugLogLevel.DEBUG);

            var request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = "GET";
            request.Timeout = 10000;
            // An HTTP error status or a timeout throws here, and non-JSON text throws in Parse;
            // the callers catch both.
            using (var response = (HttpWebResponse)request.GetResponse())
            using (var reader = new StreamReader(response.GetResponseStream()))
            {
                var data = JObject.Parse(reader.ReadToEnd());
                DebugLog.Log(data.ToString(), DebugLogLevel.TRACE);
                return data;
            }
        }

        private static string Param(string name, string value)
        {
            // A null value is sent as an empty parameter. Values are percent-escaped, so "a b"
            // becomes "a%20b".
            return "&" + name + "=" + Uri.EscapeDataString(value ?? "");
        }

        private static string UserParams(UserRegistrationModel model)
        {
            // Only dob, mobile and tid come from the model; the other fields are fixed constants.
            return Param("salutation", EssaConstants.Salutation) + Param("name", EssaConstants.Name) + Param("dob", model.dob)
                + Param("mobile", model.mobile) + Param("nationality", EssaConstants.Nationality) + Param("email", EssaConstants.Email)
                + Param("tid", model.transid);
        }

        /// <summary>
        /// Fills the model in place from the result code and returns it. Success keeps success_code
        /// for ValidateOTP and marks the user as existing. A not-exist code counts as a new user
        /// only on the retrieve API, and anything else is a service error.
        /// </summary>
        private UserRegistrationModel RequestOTP(string api, UserRegistrationModel model, bool isnew)
        {
            try
            {
                var data = GetResponse(api, UserParams(model));
                var statuscode = (string)data["status"]["resultcode"];
                var body = (JObject)data["body"];
                model.statuscode = statuscode;
                model.statusmessage = (string)body?["message"];
                if (statuscode == AmsStatusCode.DOB_MOBILE_API_SUCCESS)
                {
                    model.revStatusCode = AmsStatusCode.USER_EXISTS;
                    model.successcode = (string)body["success_code"];
                    // isnew records which API issued the OTP, so a resend or a validation repeats
                    // the same path.
                    model.isnew = isnew;
                }
                else if (statuscode == AmsStatusCode.DOB_MOBILE_NOT_EXIST_2 && api == API_RETRIEVE)
                {
                    model.revStatusCode = AmsStatusCode.USER_NEW;
                    model.isnew = true;
                }
                else
                {
                    model.revStatusCode = AmsStatusCode.SERVICE_ERROR;
                    if (statuscode == AmsStatusCode.DOB_MOBILE_TOO_MANY_REQ_OTP)
                    {
                        model.statusmessage = AmsStatusCode.STR_TOO_MANY_OTP_REQ;
                    }
                }
            }
            catch (Exception ex)
            {
                DebugLog.Log(api + " Exception: " + ex.Message, DebugLogLevel.ERROR);
                // Any exception, not only a network one, ends as NO_NETWORK through SetError,
                // whose result replaces the model.
                model = AmsStatusCode.SetError(model, AmsStatusCode.NO_NETWORK);
            }
            return model;
        }

        public UserRegistrationModel ValidateExistAccount(string nric_or_dob, string mobile)
        {
            // Each lookup builds a fresh model with a new transaction id. The preset GENERIC_ERROR
            // is replaced when a reply is parsed.
            var model = new UserRegistrationModel
            {
                dob = nric_or_dob,
                mobile = mobile,
                transid = DeviceManager.GetTransId(),
                statuscode = AmsStatusCode.GENERIC_ERROR
            };
            return RequestOTP(API_RETRIEVE, model, false);
        }

        public UserRegistrationModel ValidateExistAccount(DateTime dob, string mobile)
        {
            // The date is sent as a two-digit day, a two-digit month and a four-digit year, with
            // no separators.
            return ValidateExistAccount(dob.ToString("ddMMyyyy"), mobile);
        }

        public UserRegistrationModel RegisterUser(UserRegistrationModel model)
        {
            if (model.transid == null)
            {
                model.transid = DeviceManager.GetTransId();
            }
            return RequestOTP(API_CREATE, model, true);
        }

        public UserRegistrationModel ResendOTP(UserRegistrationModel registration)
        {
            if (registration.isnew)
            {
                return RegisterUser(registration);
            }

            // For an existing user the resend starts a new model, so fields other than dob and
            // mobile are not carried over.
            return ValidateExistAccount(registration.dob, registration.mobile);
        }

        public WifiConfigModel ValidateOTP(UserRegistrationModel registration, string otp)
        {
            try
            {
                if (registration.transid == null)
                {
                    registration.transid = DeviceManager.GetTransId();
                }
                var api = registration.isnew ? API_CREATE_OTP : API_RETRIEVE_OTP;
                var data = GetResponse(api, Param("dob", registration.dob) + Param("mobile", registration.mobile) + Param("otp", otp)
                    + Param("success_code", registration.successcode) + Param("tid", registration.transid));
                var code = (string)data["status"]["resultcode"];
                var body = (JObject)data["body"];
                var wifimodel = new WifiConfigModel { retcode = code };
                if (code == AmsStatusCode.DOB_MOBILE_API_SUCCESS)
                {
                    wifimodel.status = AmsStatusCode.OTP_VALIDATE_SUCCESS;
                    wifimodel.userid = (string)body["userid"];
                    wifimodel.enc_userid = (string)body["enc_userid"];
                    wifimodel.enc_userid_tag = (string)body["tag_userid"];
                    wifimodel.enc_password = (string)body["enc_password"];
                    wifimodel.enc_password_tag = (string)body["tag_password"];
                    // The iv text's ASCII bytes are turned into a string by HexArrayToString, and
                    // that one value is used as the nonce for both the user id and the password.
                    var nonce = SecurityHelper.Instance.HexArrayToString(Encoding.ASCII.GetBytes((string)body["iv"]));
                    wifimodel.enc_userid_nonce = nonce;
                    wifimodel.enc_password_nonce = nonce;
                }
                else if (code == AmsStatusCode.OTP_INVALID_OTP2)
                {
                    wifimodel.status = AmsStatusCode.OTP_VALIDATE_INVALID;
                }
                else
                {
                    wifimodel.status = AmsStatusCode.SERVICE_ERROR;
                    wifimodel.errormessage = (string)body?["message"];
                }
                return wifimodel;
            }
            catch (Exception ex)
            {
                DebugLog.Log("ValidateOTP Exception: " + ex.Message, DebugLogLevel.ERROR);
                // Unlike in RequestOTP, a failure here is a service error, with NO_NETWORK kept
                // only as the retcode text.
                return new WifiConfigModel
                {
                    status = AmsStatusCode.SERVICE_ERROR,
                    retcode = AmsStatusCode.NO_NETWORK.ToString()
                };
            }
        }

        public string GetIOSProfileUrl(WifiConfigModel wifi, UserRegistrationModel model)
        {
            return null;
        }

        public string GetOperatorTermsUrl()
        {
            return getIOperatorTermsUrl();
        }
    }
}
