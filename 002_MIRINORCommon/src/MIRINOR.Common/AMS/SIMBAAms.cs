 /*
  * Runs the account, one-time-password and Wi-Fi profile steps for one operator by posting JSON
  * bodies to fixed paths under essa_uri and mapping the JSON replies onto UserRegistrationModel or
  * WifiConfigModel. ValidateExistAccount asks the password retrieval path first, and a
  * DOB_MOBILE_NOT_EXIST_2 error marks the user as new, after which RegisterUser asks the register
  * path; ResendOTP repeats whichever of the two applies. ValidateOTP then sends the OTP with the
  * success_code kept from that step, and GetIOSProfileUrl downloads a profile with the credentials
  * it returned. All requests share one static HttpClient whose certificate check is
  * AmsHelper.Instance.ValidateCertificate, and the network methods log exceptions and return an
  * error model, or null for the profile, instead of throwing.
  */
 using System;
 using System.Collections.Generic;
 using MIRINOR.Common.AMS;
 using MIRINOR.Common.Enums;
 using Newtonsoft.Json;
 using System.Net.Http.Headers;
 using MIRINOR.Common.Model;
 using MIRINOR.Common.Helpers;
 using MIRINOR.Common.Portable;
 using System.IO;
 using System.Net.Http;
 using System.Security;
 using Newtonsoft.Json.Linq;
 using System.Text;
 using System.Net.Security;

 using MIRINOR.Common.Portable.Cert;
 using System.Security.Cryptography.X509Certificates;
 using System.Net;

 namespace MIRINOR.Common.Ams
 {
	 public class SIMBAAms : MIRINOR.Common.AMS.IAms
	 {
		 /// <summary>
		 /// Shared by every instance and built once in the static constructor, so each request goes
		 /// through the same client and the same certificate callback.
		 /// </summary>
		 private static readonly HttpClientHandler AmsHttpClHandler;
		 private static readonly HttpClient AmsHttpCl;

		 static SIMBAAms()
		 {
			 AmsHttpClHandler = new HttpClientHandler();
			 // The callback is attached to the handler before the client is built, so no request
			 // can go out without the certificate check.
			 AmsHttpClHandler.ServerCertificateCustomValidationCallback = AmsHelper.Instance.ValidateCertificate;
			 AmsHttpCl = new HttpClient(AmsHttpClHandler);
			 // A request slower than 10 seconds fails with an exception, which each caller's catch
			 // turns into an error result.
			 AmsHttpCl.Timeout = TimeSpan.FromSeconds(10);
		 }

		 /// <summary>
		 /// Turns the secure string back into plain text for the body and blocks on Result until
		 /// the reply arrives. SendAsync returns non-success statuses as ordinary responses rather
		 /// than exceptions, so every caller checks StatusCode itself. Only the URI and the body
		 /// length are logged.
		 /// </summary>
		 private HttpResponseMessage GetPostResponseAsync(string uri, SecureString content)
		 {
			 var httpRequestMessage = new HttpRequestMessage(new HttpMethod("POST"), uri);
			 httpRequestMessage.Content = new StringContent(SecureStringHelper.FromSecureString(content));
			 httpRequestMessage.Content.Headers.ContentType = MediaTypeHeaderValue.Parse("application/json; charset=utf-8");

			 DebugLog.Log(uri??"", DebugLogLevel.DEBUG);
			 DebugLog.Log("Data length: " + content.Length, DebugLogLevel.TRACE);

			 return AmsHttpCl.SendAsync(httpRequestMessage).Result;
		 }

		 //production: https://mirinor.simba.sg
		 protected string essa_uri = AmsHelperBase.AmsUrl?.TrimEnd('/') ?? "https://mirinor.simba.sg";

		 public string GetOperatorTermsUrl()
		 {
			 return "https://www.lorbefen.gov.sg/programme-listing/wireless-at-sg/Wireless-at-SG-Terms-and-Conditions-of-Use";
		 }

		 /// <summary>
		 /// Keeps the transaction id that ValidateExistAccount stored on the model and creates a
		 /// new one only when it is missing. A 200 reply with DOB_MOBILE_API_SUCCESS stores the
		 /// success_code that ValidateOTP must send back, and sets isnew to true so that
		 /// ValidateOTP later picks the register authenticate path.
		 /// </summary>
		 public UserRegistrationModel RegisterUser(UserRegistrationModel model)
		 {
			 if (model.transid == null)
			 {
				 model.transid = DeviceManager.GetTransId();
			 }
			 try
			 {
				 var body = "{ \"birth_date\":\"" + model.dob + "\"" +
						",\"mobile_number\":\"" + model.mobile + "\", \"transaction_id\":\"" + model.transid + "\"}";

				 var url = essa_uri + "/account/register/";
				 var data = new SecureString();
				 SecureStringHelper.AppendString(data, body);


				 var response = GetPostResponseAsync(url, data);
				if (response.StatusCode == HttpStatusCode.OK)
				{
					 var result = JObject.Parse(response.Content.ReadAsStringAsync().Result);
					 DebugLog.Log(result.ToString());
					 string successcode = (string)result[@"success_code"];
					 string statuscode = (string)result[@"status_code"];
					 // Any other code in a 200 reply is only copied to statuscode, and
					 // revStatusCode keeps its previous value.
					 model.statuscode = statuscode;
					 if (model.statuscode == AmsStatusCode.DOB_MOBILE_API_SUCCESS)
					 {
						 model.revStatusCode = AmsStatusCode.USER_EXISTS;
						 model.successcode = successcode;
						 model.isnew = true;
					 }
					 return model;
				 }
				 // Error replies are read from a "detail" object; a reply without one fails on the
				 // lookup and ends in the catch below.
				 var error = JObject.Parse(response.Content.ReadAsStringAsync().Result);
				 DebugLog.Log(error.ToString());
				 JObject details = (JObject)error["detail"];
				 model.statuscode = (string)details[@"status_code"];
				 model.statusmessage = (string)details[@"status_message"];
				 // Too many OTP requests only swaps in a fixed message and leaves revStatusCode as
				 // it was; every other error code becomes SERVICE_ERROR.
				 if (model.statuscode == AmsStatusCode.DOB_MOBILE_TOO_MANY_REQ_OTP)
				 {
					 model.statusmessage = AmsStatusCode.STR_TOO_MANY_OTP_REQ;
				 }
				 else
				 {
					model.revStatusCode = AmsStatusCode.SERVICE_ERROR;
				 }

				 return model;
			 }

			 catch (Exception ex)
			 {
				 DebugLog.Log("ValidateExistAccount Exception: " + ex.Message, DebugLogLevel.ERROR);
				 // Timeouts, unparsable replies and other exceptions are all reported as
				 // NO_NETWORK through SetError.
				 model = AmsStatusCode.SetError(model, AmsStatusCode.NO_NETWORK);
			 }
			 return model;
		 }


		 /// <summary>
		 /// Repeats the request that sent the first OTP, chosen by isnew. RegisterUser updates and
		 /// returns the same model, while ValidateExistAccount builds a new model with a fresh
		 /// transaction id.
		 /// </summary>
		 public UserRegistrationModel ResendOTP(UserRegistrationModel registration)
		 {
			 if (registration.isnew)
			 {
				 return RegisterUser(registration);
			 }

			 return ValidateExistAccount(registration.dob, registration.mobile);
		 }

		 /// <summary>
		 /// Always starts a new model with a fresh transaction id, and statuscode stays
		 /// GENERIC_ERROR until a reply overwrites it. The first argument is sent as birth_date.
		 /// </summary>
		 public UserRegistrationModel ValidateExistAccount(string nric_or_dob, string mobile)
		 {
			 string transid = DeviceManager.GetTransId();
			 var model = new UserRegistrationModel
			 {
				 dob = nric_or_dob,
				 mobile = mobile,
				 transid = transid,
				 statuscode = AmsStatusCode.GENERIC_ERROR
			 };

			 try
			 {
				 var body = "{ \"birth_date\":\"" + nric_or_dob + "\"" +
						",\"mobile_number\":\"" + mobile + "\", \"transaction_id\":\"" + transid + "\"}";

				 var data = new SecureString();
				 SecureStringHelper.AppendString(data, body);

				 var url = essa_uri + "/account/password/retrieve/";

				 var response = GetPostResponseAsync(url, data);
				 if (response.StatusCode == HttpStatusCode.OK)
				 {
					 var result = JObject.Parse(response.Content.ReadAsStringAsync().Result);
					 DebugLog.Log(result.ToString());
					 string successcode = (string)result[@"success_code"];
					 string statuscode = (string)result[@"status_code"];
					 model.statuscode = statuscode;
					 if (model.statuscode == AmsStatusCode.DOB_MOBILE_API_SUCCESS)
					 {
						 model.revStatusCode = AmsStatusCode.USER_EXISTS;
						 model.successcode = successcode;
						 // isnew false makes ValidateOTP use the password reset authenticate path.
						 model.isnew = false;
					 }
					 return model;
				 }
				 var error = JObject.Parse(response.Content.ReadAsStringAsync().Result);
				 DebugLog.Log(error.ToString());
				 JObject details = (JObject)error["detail"];
				 model.statuscode = (string)details[@"status_code"];
				 model.statusmessage = (string)details[@"status_message"];
				 // This error code means no account exists. USER_NEW is the value
				 // ValidateAndRegisterAccount checks before it calls RegisterUser when
				 // autoregister is set.
				 if (model.statuscode == AmsStatusCode.DOB_MOBILE_NOT_EXIST_2)
				 {
					 model.revStatusCode = AmsStatusCode.USER_NEW;
					 model.isnew = true;
				 }
				 else if (model.statuscode == AmsStatusCode.DOB_MOBILE_TOO_MANY_REQ_OTP)
				 {
					 model.statusmessage = AmsStatusCode.STR_TOO_MANY_OTP_REQ;
				 }
				 else
				 {
					 model.revStatusCode = AmsStatusCode.SERVICE_ERROR;
				 }
			 }
			 catch (Exception ex)
			 {
				 DebugLog.Log("ValidateExistAccount Exception: " + ex.Message, DebugLogLevel.ERROR);
				 model = AmsStatusCode.SetError(model, AmsStatusCode.NO_NETWORK);
			 }
			 return model;
		 }

		 public UserRegistrationModel ValidateExistAccount(DateTime dob, string mobile)
		 {
			 // For example, 5 March 1990 becomes "05031990" before the string overload runs.
			 string nric_or_dob = dob.ToString("ddMMyyyy");
			 return ValidateExistAccount(nric_or_dob, mobile);
		 }

		 /// <summary>
		 /// The body carries the success_code saved by ValidateExistAccount or RegisterUser, and
		 /// isnew picks either the reset or the register authenticate path, so both must come from
		 /// the same earlier call.
		 /// </summary>
		 public WifiConfigModel ValidateOTP(UserRegistrationModel registration, string otp)
		 {
			 try
			 {
				 if (registration.transid == null)
				 {
					 registration.transid = DeviceManager.GetTransId();
				 }

				 var body = "{ \"birth_date\":\"" + registration.dob + "\"" +
						",\"mobile_number\":\"" + registration.mobile + "\", \"transaction_id\":\"" + registration.transid + "\", " +
						 "\"success_code\":\"" + registration.successcode + "\", \"otp\":\"" + otp + "\"}";
				 string url;
				 if (!registration.isnew)
				 {
					 url = essa_uri + "/account/password/reset/authenticate/";
				 }
				 else
				 {
					 url = essa_uri + "/account/register/authenticate/";
				 }

				 var data = new SecureString();
				 SecureStringHelper.AppendString(data, body);

				 var response = GetPostResponseAsync(url, data);
				 var wifimodel = new WifiConfigModel();
				 // On success the plain username is stored, and each encrypted object is expected
				 // to carry ciphertext, tag and nonce fields, which are copied into matching
				 // fields.
				 if (response.StatusCode == HttpStatusCode.OK)
				 {
					 var result = JObject.Parse(response.Content.ReadAsStringAsync().Result);
					 DebugLog.Log(result.ToString());
					 wifimodel.status = AmsStatusCode.OTP_VALIDATE_SUCCESS;
					 wifimodel.userid = (string)result[@"username"];
					 string statuscode = (string)result[@"status_code"];
					 wifimodel.retcode = statuscode;
					 JObject enc_username = (JObject)result[@"encrypted_username"];
					 JObject enc_password = (JObject)result[@"encrypted_password"];
					 wifimodel.enc_userid = (string)enc_username[@"ciphertext"];
					 wifimodel.enc_password = (string)enc_password[@"ciphertext"];
					 wifimodel.enc_userid_tag = (string)enc_username[@"tag"];
					 wifimodel.enc_password_tag = (string)enc_password[@"tag"];
					 string uidnonce = (string)enc_username[@"nonce"];
					 string pwnonce = (string)enc_password[@"nonce"];
					 // Each nonce string is taken as its ASCII bytes, so "ab" gives 0x61 0x62, and
					 // those bytes are passed through HexArrayToString before they are stored.
					 byte[] uidbytes = Encoding.ASCII.GetBytes(uidnonce);
					 byte[] pwbytes = Encoding.ASCII.GetBytes(pwnonce);
					 wifimodel.enc_userid_nonce = SecurityHelper.Instance.HexArrayToString(uidbytes);
					 wifimodel.enc_password_nonce = SecurityHelper.Instance.HexArrayToString(pwbytes);
					 return wifimodel;
				 }
				 var error = JObject.Parse(response.Content.ReadAsStringAsync().Result);
				 DebugLog.Log(error.ToString());
				 JObject details = (JObject)error["detail"];
				 string code = (string)details[@"status_code"];
				 string message = (string)details[@"status_message"];
				 wifimodel.retcode = code;
				 // A wrong OTP gives OTP_VALIDATE_INVALID with no error message; any other code
				 // gives SERVICE_ERROR with the server's message.
				 if (code == AmsStatusCode.OTP_INVALID_OTP2)
				 {
					 wifimodel.status = AmsStatusCode.OTP_VALIDATE_INVALID;
				 }
				 else
				 {
					 wifimodel.status = AmsStatusCode.SERVICE_ERROR;
					 wifimodel.errormessage = message;
				 }
				 return wifimodel;
			 }
			 catch (Exception ex)
			 {
				 DebugLog.Log("ValidateOTP Exception: " + ex.Message, DebugLogLevel.ERROR);
				 // A new model is returned, so the caller gets only the status and the NO_NETWORK
				 // code as text.
				 return new WifiConfigModel
				 {
					 status = AmsStatusCode.SERVICE_ERROR,
					 retcode = AmsStatusCode.NO_NETWORK.ToString()
				 };
			 }

		 }

		 /// <summary>
		 /// Posts the Wi-Fi username and password with device_type 1 and writes the reply to a
		 /// fixed file under the base path's Content folder. The file is replaced on each call, and
		 /// the return value is that local path rather than a web address. A non-200 reply or any
		 /// exception gives null.
		 /// </summary>
		 public string GetIOSProfileUrl(WifiConfigModel wifi, UserRegistrationModel model)
		 {
			 try
			 {
				 var url = essa_uri + "/config/";
				 var body = "{\"username\":\"" + wifi.userid + "\",\"password\":\"" + wifi.password
						 + "\",\"transaction_id\":\"" + model.transid + "\",\"device_type\":1}";
				 var data = new SecureString();
				 SecureStringHelper.AppendString(data, body);

				 var response = GetPostResponseAsync(url, data);
				 if (response.StatusCode == HttpStatusCode.OK)
				 {
					 var lstBytes = new List<byte>();
					 byte[] block = new byte[1];
					 using (Stream stream = response.Content.ReadAsStreamAsync().Result)
					 {
						 // Reads one byte at a time until Read returns 0 at the end of the stream.
						 while (stream.Read(block, 0, 1) > 0)
						 {
							 lstBytes.Add(block[0]);
						 }
					 }

					 var filePath = System.IO.Path.Combine(FileNativeHelper.GetBasePath(), "Content", "SIMBAConfig.mobileconfig");
					 System.IO.File.WriteAllBytes(filePath, lstBytes.ToArray());
					 return filePath;

				 }
			 }
			 catch (Exception ex)
			 {
				 DebugLog.Log("SIMBA:GetIOSProfileUrl Exception: " + ex.Message, DebugLogLevel.ERROR);
			 }

			 return null;
		 }
	 }
 }
