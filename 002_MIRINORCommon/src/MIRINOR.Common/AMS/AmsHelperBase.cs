using System;
using MIRINOR.Common.Enums;
using MIRINOR.Common.Model;
using MIRINOR.Common.Portable;
using MIRINOR.Common.Portable.Cert;
using System.Security.Cryptography.X509Certificates;
using MIRINOR.Common.Ams;
using System.Net;
using System.Net.Security;

namespace MIRINOR.Common.AMS
{
	/// <summary>
	/// Creates per-operator account clients and pins the server root certificate for the duration
	/// of each AmsCall.
	/// </summary>
	public class AmsHelperBase
	{
		/// <summary>
		/// Read by ValidateCertificate. It is one field per instance, so calls for different telcos
		/// on the same instance share it.
		/// </summary>
		private TelcoEnum selectedTelco;

		// Base URL that the account clients call instead of their operator's host; null when MIRINOR_AMS_URL is unset.
		public static string AmsUrl = Environment.GetEnvironmentVariable("MIRINOR_AMS_URL");

		/// <summary>
		/// This base version does not call SetSelectedTelco; only the AmsHelper override records
		/// the telco.
		/// </summary>
		protected virtual IAms GetAMS(TelcoEnum telco)
		{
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
				default:
					return null;
			}
		}

		public void SetSelectedTelco(TelcoEnum telco)
		{
			selectedTelco = telco;
		}

		/// <summary>
		/// Accepts a server only when there are no policy errors and the chain's root matches the
		/// certificate stored for selectedTelco. Any exception rejects it.
		/// </summary>
		public virtual bool ValidateCertificate(
                   object sender,
                   X509Certificate certificate,
                   X509Chain chain,
                   SslPolicyErrors sslPolicyErrors)
		{
			try
			{

				bool certOK = false;

				//Check basic policy errors
				if (sslPolicyErrors != SslPolicyErrors.None)
				{
					//Basic checks fail
					return false;
				}

				//Cast the X509Certificate to a X509Certificate2
				X509Certificate2 certificate2 = (X509Certificate2)certificate;

				if (chain.ChainElements.Count == 0)
				{
					//Needed to ensure the chain reflects it being called from a callback.
					chain.Build(certificate2);
				}

				//Get the root certificate from the chain.
				X509Certificate rootCertificate = GetRootCertificate(chain);

				if (rootCertificate != null)
				{
					//Compare the root certificates to make sure they match
					certOK = CertificateHelper.CompareCert(rootCertificate, selectedTelco);
				}

				return certOK;
			}
			catch (System.Exception e)
			{
				DebugLog.Log("The exception is " + e.Message);
				return false;
			}
		}

		static X509Certificate GetRootCertificate(X509Chain chain)
		{
			//Get the root certificate from a Chain
			if (chain.ChainElements.Count > 0)
			{
				// X509Chain lists the leaf first and the root last.
				return chain.ChainElements[chain.ChainElements.Count - 1].Certificate;
			}
			return null;
		}

		/// <summary>
		/// The validation callback is process-wide, so every HTTPS request made during func is
		/// checked against this pin. The finally block detaches it even when func throws.
		/// </summary>
		public virtual T AmsCall<T>(Func<T> func)
		{
			System.Net.ServicePointManager.ServerCertificateValidationCallback += ValidateCertificate;
			try
			{
				return func();
			}
			finally
			{
				System.Net.ServicePointManager.ServerCertificateValidationCallback -= ValidateCertificate;
			}

		}

		public virtual UserRegistrationModel ValidateAndRegisterAccount(string nric, string mobile, TelcoEnum provider, bool autoregister)
		{
			return AmsCall(() =>
			{
				var ams = GetAMS(provider);
				var model = ams.ValidateExistAccount(nric, mobile);
				model.provider = provider;
				if (model.revStatusCode == AmsStatusCode.USER_NEW && autoregister)
				{
					model = ams.RegisterUser(model);
				}
				return model;
			});
		}

		public UserRegistrationModel ResendOTP(UserRegistrationModel registration)
		{
			return AmsCall(() => GetAMS(registration.provider).ResendOTP(registration));
		}

		/// <summary>
		/// Runs outside AmsCall, so no pinning callback is attached for this call.
		/// </summary>
		public virtual string GetIOSProfileUrl(WifiConfigModel wifi, UserRegistrationModel model)
		{
			return GetAMS(model.provider).GetIOSProfileUrl(wifi, model);
		}

		public virtual string GetOperatorTermsUrl(TelcoEnum provider)
		{
			return GetAMS(provider).GetOperatorTermsUrl();
		}
	}
}
