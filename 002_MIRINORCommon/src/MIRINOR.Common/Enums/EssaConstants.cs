/*
 * Holds static values for request fields: fixed strings, an AuthPwd decrypted once through
 * SecurityHelper when the class is first used, and properties recomputed on each read from the
 * current date, the OS version or the device id.
 */
using System;
using MIRINOR.Common.Helpers;
using MIRINOR.Common.Portable;

namespace MIRINOR.Common.Enums
{
	public class EssaConstants
	{
		public static string AuthUid = "YOUR_AUTH_UID";
		public static string AuthPwd = SecurityHelper.Instance.Decrypt("mbWZX4iyzkf67whvkxrs8X7klw==");
		public static string Dob
		{
			get
			{
				return DateTime.Now.ToString("dd/MM/yyyy");
			}
		}

		public static string DobDash
		{
			get
			{
				return DateTime.Now.ToString("yyyy-MM-dd");
			}
		}

		public static string Salutation = "Mr";
		public static string Nationality = "SGP";
		public static string DOB = "1902";

		public static string Email
		{
			get
			{
                string version = "1.0";
				version = version.Replace('.', '_');
				// With OS major version 10 this gives "1_0.10.win@device-reg.example".
				return (version + "." + Environment.OSVersion.Version.Major + ".win") + "@device-reg.example";
			}
		}

		public static string Name
		{
			get
			{
				return DeviceManager.GetDeviceId();
			}
		}


	}
}
