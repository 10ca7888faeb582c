using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using MIRINOR.Common.Helpers;
using MIRINOR.Common.Model;
using MIRINOR.Common.Portable;

namespace MIRINOR.Common.Manager
{
	public class DiagnosticsManager
	{
		/// <summary>
		/// Set only by Init. A null value sends SubmitToFormSG down the direct SendAsync path.
		/// </summary>
		private static IGetWebResponseHelper GetWebResponseHelper;

		public static string GFORMS_URL = "https://docs.google.com/forms/d/e/YOUR_FORM_ID/formResponse";
		public const string GFORMS_ELE_NAME = "entry.676404831";
		public static string FORMSSG_URL = "https://form.gov.sg/api/v3/forms/YOUR_FORM_ID/submissions/email?captchaResponse=null";
		/// <summary>
		/// Doubled braces become literal JSON braces under string.Format. {0} receives the
		/// diagnostics JSON, already escaped, as the answer of a single text field.
		/// </summary>
		public const string FORMSSG_BODY_FORMAT = "{{\"responses\":[{{\"_id\":\"5bee55c4ccecca000fd23ac4\",\"question\":\"Long Text\",\"fieldType\":\"textarea\",\"answer\":\"{0}\"}}]}}";
		public const string FORMSSG_BODY_KEY = "body";
		/// <summary>
		/// Upper bound in milliseconds for an accepted ping round trip; replies at or above it are
		/// recorded as ErrorString.
		/// </summary>
		private const long TimeOutValue = 10000;

		public static string urlpath = "https://diagnostic-test.example/file1mb.png";
		public static string[] amshosts = { "web.m1net.com.sg", "api.wifi.starhub.net.sg", "singtel-mirinor.singtel.com" };

		private static bool useFormsSG = true;
		/// <summary>
		/// Stored or returned in place of a measurement whenever a check fails, so every failure
		/// shows the same marker.
		/// </summary>
		private static readonly string ErrorString = "Error";

		/// <summary>
		/// Reads the plain-text body and strips newlines. A non-OK status falls through to
		/// ErrorString, and an exception is logged and also gives ErrorString.
		/// </summary>
		public static string GetMyIP()
		{
			try
			{
				HttpWebRequest requestrp = HttpWebRequest.Create("https://wtfismyip.com/text") as HttpWebRequest;
				using (HttpWebResponse responserp = requestrp.GetResponse() as HttpWebResponse)
				{
					if (responserp.StatusCode == HttpStatusCode.OK)
					{
						using (StreamReader sr = new StreamReader(responserp.GetResponseStream()))
						{
							return sr.ReadToEnd().Replace("\n", "");
						}
					}
				}
			}
			catch (Exception ex)
			{
				DebugLog.Log("The exception is " + ex.Message, DebugLogLevel.ERROR);
			}

			return ErrorString;
		}

		public static void Init(IGetWebResponseHelper helper)
		{
			GetWebResponseHelper = helper;
		}

		public static string PingSIMBA()
		{
			string Value = ErrorString;
			// The clock starts before GetResponse and stops once headers arrive, so the figure
			// includes connection setup. Only WebException is caught here; other exceptions reach
			// the caller, and in PingAMS they end up in item.exception.
			HttpWebRequest requestrp = WebRequest.CreateHttp("https://mirinor.simba.sg/ping/");
			requestrp.Method = "GET";
			DateTime d0 = DateTime.Now;
			try
			{
				HttpWebResponse responserp = requestrp.GetResponse() as HttpWebResponse;

				if (responserp.StatusCode == HttpStatusCode.OK)
				{
					DateTime d1 = DateTime.Now;
					using (StreamReader sr = new StreamReader(responserp.GetResponseStream()))
					{
						String output = sr.ReadToEnd();
						DebugLog.Log(output, DebugLogLevel.TRACE);
						// The body must be exactly the quoted JSON string "pong"; any other body
						// leaves ErrorString.
						if (!string.IsNullOrWhiteSpace(output) && output == "\"pong\"")
						{
							TimeSpan diff = d1.Subtract(d0);
							// The cast truncates: an elapsed 123.7 ms gives "123 ms".
							Value = string.Format("{0} ms", (int)diff.TotalMilliseconds);
						}

						sr.Close();
					}
				}

				responserp.Close();
				return Value;
			}
			catch (WebException e)
			{
				DebugLog.Log("SIMBA Ping exception: " + e.Message, DebugLogLevel.ERROR);
			}

			return Value;
		}

		/// <summary>
		/// Pings the three amshosts in order with one Ping instance. A reply with RoundtripTime 0,
		/// as for a failed reply, or at or above TimeOutValue records ErrorString. An exception
		/// stops the sequence and leaves later fields unchanged.
		/// </summary>
		public static bool PingAMS(DiagnosticsItem item)
		{
			try
			{
				System.Net.NetworkInformation.Ping ping = new System.Net.NetworkInformation.Ping();
				System.Net.NetworkInformation.PingReply pingResult = ping.Send(amshosts[0]);
				if (pingResult.RoundtripTime < TimeOutValue && pingResult.RoundtripTime > 0)
				{
					item.ams_m1_ping = pingResult.RoundtripTime.ToString() + " ms";
				}
				else
				{
					item.ams_m1_ping = ErrorString;
				}

				pingResult = ping.Send(amshosts[1]);
				if (pingResult.RoundtripTime < TimeOutValue && pingResult.RoundtripTime > 0)
				{
					item.ams_starhub_ping = pingResult.RoundtripTime.ToString() + " ms";
				}
				else
				{
					item.ams_starhub_ping = ErrorString;
				}

				pingResult = ping.Send(amshosts[2]);
				if (pingResult.RoundtripTime < TimeOutValue && pingResult.RoundtripTime > 0)
				{
					item.ams_singtel_ping = pingResult.RoundtripTime.ToString() + " ms";
				}
				else
				{
					item.ams_singtel_ping = ErrorString;
				}

				item.ams_simba_ping = PingSIMBA();
				return true;
			}
			catch (Exception e)
			{
				// Each exception is appended on a new line and counted, so several checks can
				// share one item's error log.
				if (!string.IsNullOrEmpty(item.exception))
				{
					item.exception += "\n";
				}
				item.exception += e.ToString();
				item.exceptionCount++;
			}

			return false;
		}

		public static bool PingGoogle(DiagnosticsItem item)
		{
			try
			{
				System.Net.NetworkInformation.Ping ping = new System.Net.NetworkInformation.Ping();
				// The readings follow the same window as PingAMS, but this text has no space
				// before "ms".
				System.Net.NetworkInformation.PingReply pingResult = ping.Send("8.8.8.8");
				if (pingResult.RoundtripTime < TimeOutValue && pingResult.RoundtripTime > 0)
				{
					item.common_google_ping = pingResult.RoundtripTime.ToString() + "ms";
				}
				else
				{
					item.common_google_ping = ErrorString;
				}

				return true;
			}
			catch (Exception e)
			{
				if (!string.IsNullOrEmpty(item.exception))
				{
					item.exception += "\n";
				}
				item.exception += e.ToString();
				item.exceptionCount++;
			}

			return false;
		}

		/// <summary>
		/// Downloads urlpath fully into memory and times it in whole milliseconds.
		/// </summary>
		public static double TestDownloadSpeed()
		{
			try
			{
				WebClient client = new WebClient();
				long startTime = DateTime.Now.Ticks;
				var data = client.DownloadData(urlpath);
				long dur = (DateTime.Now.Ticks - startTime) / TimeSpan.TicksPerMillisecond;

				// The result is 8000 / dur, truncated to three decimals. For dur = 500 ms, 8 / 500
				// * 1000 * 1000 = 16000, then (int) 16000 / 1000.0 = 16.0. Any exception returns
				// 0.
				double mbps = 8 / (double)dur * 1000 * 1000;

				return ((int)(mbps)) / 1000.0;
			}
			catch
			{
				return 0;
			}
		}

		public static bool SubmitDiagnostics(DiagnosticsItem diagItem)
		{
			// useFormsSG is private and this class never changes it, so this path always takes
			// SubmitToFormSG.
			if (useFormsSG)
			{
				return SubmitToFormSG(diagItem);
			}
			else
			{
				return SubmitToGoogleForm(diagItem);
			}
		}

		/// <summary>
		/// Returns false when di or its dictionary is null, on any exception, or when the reply
		/// lacks a non-blank submissionId.
		/// </summary>
		public static bool SubmitToFormSG(DiagnosticsItem di)
		{
			try
			{
				var httpClientHandler = new HttpClientHandler();
				var HttpCl = new HttpClient(httpClientHandler);
				var kvp = di?.GetInfoDict();
				if (kvp == null)
				{
					return false;
				}

				string json = JsonConvert.SerializeObject(kvp);
				// Backslashes are doubled before quotes are escaped, so the backslashes added for
				// quotes are not doubled again. For example, {"a":"b"} becomes {\"a\":\"b\"} and
				// fits inside the answer string.
				string responses = string.Format(FORMSSG_BODY_FORMAT, json.Replace(@"\", @"\\").Replace("\"", "\\\""));
				bool flag = false;

				// Each delimiter line is "--" plus the boundary declared in the Content-Type
				// header below, and the closing one also ends with "--". The two strings must stay
				// in step.
				string content = "------WebKitFormBoundary7MA4YWxkTrZu0gW\r\nContent-Disposition: form-data; name=\"body\"\r\n\r\n" + responses + "\r\n------WebKitFormBoundary7MA4YWxkTrZu0gW--";
				var request = new HttpRequestMessage(new HttpMethod("POST"), FORMSSG_URL);
				request.Content = new StringContent(content);
				request.Content.Headers.ContentType = System.Net.Http.Headers.MediaTypeHeaderValue.Parse("multipart/form-data; boundary=----WebKitFormBoundary7MA4YWxkTrZu0gW");

				HttpResponseMessage response = null;
				if (GetWebResponseHelper == null || GetWebResponseHelper.OsType() != AppVersionItem.Windows)
				{
					response = HttpCl.SendAsync(request).Result;
				}
				// NOTE every platform should have its own way of calling web service, this is because of some platform doesn't allow 
				// calling web method with Acyn/Await, which can cause error on the client
				else
				{
					DebugLog.Log("Diagonistics - Platform GetWebResponse called.", DebugLogLevel.DEBUG);

					// windows below method
					if (GetWebResponseHelper.OsType() == AppVersionItem.Windows)
					{
						try
						{
							// On Windows the send runs on a thread-pool task before blocking, so
							// its continuation does not need the blocked caller's synchronization
							// context.
							response = System.Threading.Tasks.Task.Run(() => HttpCl.SendAsync(request)).Result;
						}
						catch (Exception e)
						{
							// After this catch, response stays null, so the parse below throws and
							// the outer catch returns false.
							Console.WriteLine(e.Message);
							DebugLog.Log("Diagonistics - GetwebResponse ------------------> " + e.ToString());
						}
					}
				}

				// Success is judged by the JSON body, not by the status code.
				JObject o = JObject.Parse(response.Content.ReadAsStringAsync().Result);
				string str = (string)o["submissionId"];
				if (!string.IsNullOrWhiteSpace(str))
				{
					flag = true;
				}

				return flag;
			}
			catch (Exception ex)
			{
				DebugLog.Log("SubmitToFormSG Exception: " + ex.Message, DebugLogLevel.ERROR);
				return false;
			}
		}

		/// <summary>
		/// Posts the whole JSON as the value of the single field GFORMS_ELE_NAME. Returns true only
		/// for HTTP 200 and false on any exception.
		/// </summary>
		public static bool SubmitToGoogleForm(DiagnosticsItem di)
		{
			try
			{
				var kvp = di?.GetInfoDict();
				if (kvp == null)
				{
					return false;
				}

				string json = JsonConvert.SerializeObject(kvp);
				var httpClient = new HttpClient();
				FormUrlEncodedContent content = new FormUrlEncodedContent(new Dictionary<String, String> { { GFORMS_ELE_NAME, json } });

				var response = httpClient.PostAsync(GFORMS_URL, content);
				System.Threading.Tasks.Task.WaitAll(response);
				return response.Result.StatusCode == HttpStatusCode.OK;
			}
			catch
			{
				return false;
			}
		}

		public static List<string> GetDiagnosticsHeader()
		{
			// These strings are also matched exactly in GetDiagnosticsInfo; renaming one means
			// changing both.
			List<string> headers = new List<string>()
			{
				"Diagnostics Information",
				"Device Information"
			};
			return headers;
		}

		public static Dictionary<string, List<string>> GetDiagnosticsGroups(DiagnosticsItem info)
		{
			List<string> headers = DiagnosticsManager.GetDiagnosticsHeader();

			Dictionary<string, List<string>> diagnosticsList = new Dictionary<string, List<string>>();
			foreach (string header in headers)
			{
				// One entry per header. A repeated header would make Add throw.
				diagnosticsList.Add(header, DiagnosticsManager.GetDiagnosticsInfo(header, info));
			}
			return diagnosticsList;
		}

		/// <summary>
		/// An unknown header gives an empty list. Null or empty fields are skipped, so their lines
		/// are absent rather than blank.
		/// </summary>
		public static List<string> GetDiagnosticsInfo(string header, DiagnosticsItem info)
		{
			List<string> diagList = new List<string>();
			if ("Diagnostics Information" == header)
			{
				if (!string.IsNullOrEmpty(info.diagnostic_mode))
				{
					diagList.Add("Diagnostics Mode:\t" + info.diagnostic_mode);
				}
				if (!string.IsNullOrEmpty(info.connect_mode))
				{
					diagList.Add("Connectivity Mode:\t" + info.connect_mode);
				}
			}
			else if ("Device Information" == header)
			{
				if (!string.IsNullOrEmpty(info.device_model))
				{
					diagList.Add("Device Model:\t" + info.device_model);
				}
				if (!string.IsNullOrEmpty(info.device_make))
				{
					diagList.Add("Device Make:\t" + info.device_make);
				}
				if (!string.IsNullOrEmpty(info.os))
				{
					diagList.Add("Device OS:\t" + info.os);
				}
				if (!string.IsNullOrEmpty(info.os_version))
				{
					diagList.Add("Device OS Version:\t" + info.os_version);
				}
			}
			return diagList;
		}




        private class FormsSGResponse
        {
            public FormsSGResponse()
            {
            }

            public string message { get; set; }

            public string submissionId { get; set; }
        }
	}
}
