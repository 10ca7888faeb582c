/*
 * Static HTTP helpers share one HttpClient whose certificate check depends on the OS. On Mac and
 * Windows, the root of the server's chain must match the certificate that CertificateHelper holds
 * for TelcoEnum.LORBEFEN. On Android, only the default policy errors are checked, and on other
 * systems the handler keeps its default. GetwebResponse and SaveImage use a Task.Run path only
 * when Init has supplied a helper that reports Windows, so Init must run first for that path to be
 * taken. ReadWebResponse works apart from the client, on a request the caller supplies.
 */
using System;
using MIRINOR.Common.AMS;
using MIRINOR.Common.Model;
using MIRINOR.Common.Portable;
using MIRINOR.Common.Portable.Cert;
using System.Text;
using System.Net;
using System.IO;
using System.Xml;
using System.Security.Cryptography.X509Certificates;
using MIRINOR.Common.Enums;
using System.Net.Http;

namespace MIRINOR.Common.Helpers
{
	public class WebHelper
	{
		private static IGetWebResponseHelper GetWebResponseHelper;
		/// <summary>
		/// Once set, it records that WebResponseCall has added ValidateCertificate to the
		/// process-wide ServicePointManager callback, so the handler is added only once.
		/// </summary>
		private static System.Net.Security.RemoteCertificateValidationCallback RemCertValCB;		

		private static readonly HttpClientHandler HttpClHandler;
		private static readonly HttpClient HttpCl;

		static WebHelper()
		{
			HttpClHandler = new HttpClientHandler();
			var ostype = FileNativeHelper.GetOSType();
			if (ostype == OSType.Mac || ostype == OSType.Windows)
			{
				HttpClHandler.ServerCertificateCustomValidationCallback = ValidateCertificate;
			}
			if (ostype == OSType.Android)
			{
				HttpClHandler.ServerCertificateCustomValidationCallback = (httpRequestMessage, cert, cetChain, policyErrors) =>
				{
					return policyErrors == System.Net.Security.SslPolicyErrors.None;
				};

			}
			HttpCl = new HttpClient(HttpClHandler);
			HttpCl.Timeout = TimeSpan.FromSeconds(10);
		}

		/// <summary>
		/// Sends inputXml as an ASCII form POST on the given request and returns only the reply's
		/// InnerText, so "&lt;a&gt;x&lt;b&gt;y&lt;/b&gt;&lt;/a&gt;" gives "xy". The null
		/// XmlResolver keeps the parser from loading external resources, and request or parse
		/// errors reach the caller.
		/// </summary>
		public static string ReadWebResponse(string inputXml, HttpWebRequest webReq)
		{
			webReq.Method = "POST";
			webReq.ContentType = "application/x-www-form-urlencoded";
			byte[] bytes = Encoding.ASCII.GetBytes(inputXml);
			webReq.ContentLength = bytes.Length;
			Stream requestStream = webReq.GetRequestStream();
			requestStream.Write(bytes, 0, bytes.Length);
			requestStream.Close();
			using (HttpWebResponse httpWebResponse = (HttpWebResponse)webReq.GetResponse())
			using (StreamReader streamReader = new StreamReader(httpWebResponse.GetResponseStream()))
			{
				string retVal = streamReader.ReadToEnd();
				DebugLog.Log(retVal);
				XmlDocument xmlDocument = new XmlDocument();
				xmlDocument.XmlResolver = null;
				xmlDocument.LoadXml(retVal);
				string innerText = xmlDocument.InnerText;
				streamReader.Close();
				httpWebResponse.Close();
				return innerText;
			}
		}

		/// <summary>
		/// Downloads url and writes its bytes to path, replacing any file there. If the download
		/// fails, the stream stays null, CopyTo throws, and the outer catch returns false.
		/// </summary>
		public static bool SaveImage(string url, string path)
		{
			try
			{
				byte[] content;

				Stream lxResponse = null;

				if (GetWebResponseHelper == null || GetWebResponseHelper.OsType() != AppVersionItem.Windows)
				{
					DebugLog.Log("Save Image - Default GetWebResponse called.", DebugLogLevel.DEBUG);
					try
					{
						lxResponse = HttpCl.GetStreamAsync(url).Result;
					}
					catch (Exception exc)
					{
						DebugLog.Log("Save Image - GetwebResponse Exception - " + exc.ToString(), DebugLogLevel.FATAL);
					}
				}
				else
				{
					DebugLog.Log("Save Image - Platform GetWebResponse called.", DebugLogLevel.DEBUG);
					if (GetWebResponseHelper.OsType() == AppVersionItem.Windows)
					{
						try
						{
							// Task.Run starts the async download on a pool thread, so the wait on
							// Result does not need the caller's synchronization context to resume.
							lxResponse = System.Threading.Tasks.Task.Run(() => GetImageStreamAsync(url)).Result;
						}
						catch (Exception ex)
						{
							Console.WriteLine(ex.Message);
							DebugLog.Log("Save Image - GetwebResponse ------------------> " + ex.ToString());
						}
					}
				}

				using (lxResponse)
				using (MemoryStream memoryStream = new MemoryStream())
				{
					lxResponse.CopyTo(memoryStream);
					content = memoryStream.ToArray();
				}

				using (FileStream fs = new FileStream(path, FileMode.Create))
				{
					fs.Write(content, 0, content.Length);
				}
				return true;
			}
			catch (Exception ex)
			{
				DebugLog.Log("The exception is " + ex.Message);
				return false;
			}
		}

		/// <summary>
		/// Rejects any basic policy error or a missing certificate, builds the chain when the
		/// callback received an empty one, and accepts only when the chain's root matches the
		/// certificate for TelcoEnum.LORBEFEN. Any exception, such as a certificate that is not an
		/// X509Certificate2, rejects the connection.
		/// </summary>
		static bool ValidateCertificate(
						   object sender,
						   X509Certificate certificate,
						   X509Chain chain,
						   System.Net.Security.SslPolicyErrors sslPolicyErrors)
		{
			try
			{

				bool certOK = false;

				//Check basic policy errors
				if (sslPolicyErrors != System.Net.Security.SslPolicyErrors.None)
				{
					//Basic checks fail
					return false;
				}

				if (certificate == null)
				{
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
					certOK = CertificateHelper.CompareCert(rootCertificate, TelcoEnum.LORBEFEN);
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
				// The last element is the root; for a leaf, an intermediate and a root, that is
				// index 2.
				return chain.ChainElements[chain.ChainElements.Count - 1].Certificate;
			}

			return null;
		}

		/// <summary>
		/// Adds the callback the first time only and never removes it, so it stays on the
		/// process-wide manager for every later request.
		/// </summary>
		static T WebResponseCall<T>(Func<T> func)
		{
			if (RemCertValCB == null)
			{
				System.Net.ServicePointManager.ServerCertificateValidationCallback += ValidateCertificate;
				RemCertValCB = System.Net.ServicePointManager.ServerCertificateValidationCallback;
			}
			return func();
		}

		public static void Init(IGetWebResponseHelper helper)
		{
			GetWebResponseHelper = helper;
		}

		/// <summary>
		/// Returns "" when there is no connection or when any download fails, so an empty body
		/// cannot be told apart from a failure.
		/// </summary>
		public static string GetwebResponse(string url)
		{
			string responseStr = "";
			if (NetInfo.HasNetworkConnection || NetInfo.IsWiFiConnected)
			{
				if (GetWebResponseHelper == null || GetWebResponseHelper.OsType() != AppVersionItem.Windows)
				{
					DebugLog.Log("Default GetWebResponse called.", DebugLogLevel.DEBUG);
					try
					{
						responseStr = HttpCl.GetStringAsync(url).Result;
					}
					catch (Exception exc)
					{
						DebugLog.Log("GetwebResponse Exception - " + exc.ToString(), DebugLogLevel.FATAL);
					}
				}
				else
				{
					DebugLog.Log("Platform GetWebResponse called.", DebugLogLevel.DEBUG);
					if (GetWebResponseHelper.OsType() ==  AppVersionItem.Windows)
					{
						try
						{
							responseStr = System.Threading.Tasks.Task.Run(() => GetServerString(url)).Result;
						}
						catch (Exception ex)
						{
							Console.WriteLine(ex.Message);
							DebugLog.Log("GetwebResponse ------------------> " + ex.ToString());
						}
					}
                }
			}
			return responseStr;
		}

		/// <summary>
		/// Catches its own exceptions and returns "", so the caller's catch sees only task-level
		/// failures.
		/// </summary>
		static async System.Threading.Tasks.Task<String> GetServerString(string url)
		{
			string resp = "";

			try
			{
				resp = await HttpCl.GetStringAsync(url);
			}
			catch (Exception exc)
			{
				DebugLog.Log("GetwebResponse Exception - " + exc.ToString(), DebugLogLevel.FATAL);
			}

			return resp;

		}

		/// <summary>
		/// Returns null when the download fails or the helper does not report Windows.
		/// </summary>
		private static async System.Threading.Tasks.Task<Stream> GetImageStreamAsync(string url)
		{
			Stream lxResponse = null;

			DebugLog.Log("Save Image - Platform GetWebResponse called.", DebugLogLevel.DEBUG);
			if (GetWebResponseHelper.OsType() == AppVersionItem.Windows)
			{
				try
				{
					lxResponse = await HttpCl.GetStreamAsync(url);
				}
				catch (Exception ex)
				{
					Console.WriteLine(ex.Message);
					DebugLog.Log("Save Image - GetwebResponse ------------------> " + ex.ToString());
				}
			}

			return lxResponse;
		}
	}
}
