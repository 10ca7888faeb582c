using System.Text.RegularExpressions;
using System;
using System.Linq;
using MIRINOR.Common.AMS;
using MIRINOR.Common.Enums;

namespace MIRINOR.Common.Helpers
{
	public class Validator
	{
		// Weightage during Validation
		private static int[] WEIGHT = { 2, 7, 6, 5, 4, 3, 2 };

		/// <summary>
		/// Each table is indexed by total % 11, so its 11 entries cover offsets 0 to 10.
		/// </summary>
		private static char[] S_NRIC_ALPHA = { 'J', 'Z', 'I', 'H', 'G', 'F', 'E', 'D', 'C', 'B', 'A' };
		private static char[] T_NRIC_ALPHA = { 'G', 'F', 'E', 'D', 'C', 'B', 'A', 'J', 'Z', 'I', 'H' };
		private static char[] F_FIN_ALPHA = { 'X', 'W', 'U', 'T', 'R', 'Q', 'P', 'N', 'M', 'L', 'K' };
		private static char[] G_FIN_ALPHA = { 'R', 'Q', 'P', 'N', 'M', 'L', 'K', 'X', 'W', 'U', 'T' };

		/// <summary>
		///	 FIN Sample validation  
		/// 
		/// NRIC or FIN should validate if the string:
		/// - is exactly 9 chars in length
		/// - first char is S/T for NRIC or F/G for FIN
		/// - values 1-7 are all digits
		/// - last char is a valid checksum 
		/// </summary>
		/// @param fin
		/// @return
		public static bool IsFinValid(string fin)
		{
			if (fin == null || fin.Length == 0)
			{
				return false;
			}

			if (fin.Length != 9)
			{
				return false;
			}

			int totalLength = fin.Length;
			int highestPos = totalLength - 1;
			char checkChar = fin[0];
			char lastChar = fin[highestPos];

			// Validate first & last posn
			if (!char.IsLetter(checkChar) || !char.IsLetter(lastChar))
			{
				return false;
			}

			if (checkChar != 'F' && checkChar != 'G')
			{
				return false;
			}

			int total = 0;
			try
			{
				// Values 1-7 should be integers
				for (int i = 1; i <= highestPos - 1; i++)
				{
					if (!char.IsDigit(fin[i]))
					{
						return false;
					}
					// char.IsDigit accepts non-ASCII decimal digits, which int.Parse may reject
					// with a FormatException. That exception is caught below and the method
					// returns false.
					int digit = int.Parse(fin[i].ToString());
					total += digit * WEIGHT[i - 1];
				}
				int offset = total % 11;
				if (checkChar == 'F')
				{
					if (lastChar == F_FIN_ALPHA[offset])
					{
						return true;
					}
				}
				else// G
				{
					if (lastChar == G_FIN_ALPHA[offset])
					{
						return true;
					}
				}
				return false;
			}
			catch (FormatException ex)
			{
				string e = ex.Message;
			}

			return false;
		}

		/// <summary>
		/// NSN Sample validation  
		/// 
		/// </summary>
		/// @param mobile
		/// @return
		public static bool IsMobileValid(string mobile)
		{
			// The number must be exactly 8 digits starting with 9 or 8. A null argument makes
			// Regex.IsMatch throw.
			return Regex.IsMatch(mobile, @"^[98]\d{7}$");
		}

		/// <summary>
		///	 NRIC Sample validation  
		/// 
		/// NRIC or FIN should validate if the string:
		/// - is exactly 9 chars in length
		/// - first char is S/T for NRIC or F/G for FIN
		/// - values 1-7 are all digits
		/// - last char is a valid checksum 
		/// </summary>
		/// @param nric
		/// @return
		public static bool IsNricValid(string nric)
		{
			if (nric == null || nric.Length == 0)
			{
				return false;
			}

			if (nric.Length != 9)
			{
				return false;
			}

			int totalLength = nric.Length;
			int highestPos = totalLength - 1;
			char checkChar = nric[0];
			char lastChar = nric[highestPos];

			// Validate first & last posn
			if (!char.IsLetter(checkChar) || !char.IsLetter(lastChar))
			{
				return false;
			}

			if (checkChar != 'S' && checkChar != 'T')
			{
				return false;
			}

			int total = 0;
			try
			{
				// Values 1-7 should be integers
				for (int i = 1; i <= highestPos - 1; i++)
				{
					if (!char.IsDigit(nric[i]))
					{
						return false;
					}
					int digit = int.Parse(nric[i].ToString());
					total += digit * WEIGHT[i - 1];
				}
				int offset = total % 11;
				if (checkChar == 'S')
				{
					if (lastChar == S_NRIC_ALPHA[offset])
					{
						return true;
					}
				}
				else// T
				{
					if (lastChar == T_NRIC_ALPHA[offset])
					{
						return true;
					}
				}
				return false;
			}
			catch (FormatException ex)
			{
				string e = ex.Message;
			}

			return false;
		}

		/// <summary>
		/// Validate a year as sane
		/// </summary>
		/// @param yob
		/// @return
		public static bool IsYearOfBirthValid(string yob)
		{
			try
			{
				// A null string converts to 0 and fails the range check. Non-numeric text throws
				// and returns false. The bounds are inclusive.
				int value = Convert.ToInt32(yob);
				if (value < 1902 || value > 2100)
				{
					return false;
				}
				return true;
			}
			catch
			{
				return false;
			}
		}

		/// <summary>
		/// The first failing check decides the returned code, and "" means every check passed. The
		/// mobiles are compared before the +65 is stripped, so they must match exactly as typed.
		/// mobile1 must not be null.
		/// </summary>
		public static string validateRegistrationFields(string nric, string mobile1, string mobile2, TelcoEnum provider)
		{
			if (mobile1 != mobile2)
			{
				return AmsStatusCode.STR_MOBILES_DONT_MATCH;
			}

			if (provider == TelcoEnum.None)
			{
				return AmsStatusCode.STR_NO_PROVIDER;
			}

			if (!Validator.IsNricValid(nric) && !Validator.IsFinValid(nric))
			{
				return AmsStatusCode.STR_INVALID_NRIC;
			}
            // WSSP-595 Stripping country code if if present, before validating
			if (mobile1.StartsWith("+65"))
			{
				// For example, "+6591234567" becomes "91234567".
				mobile1 = mobile1.Substring(3);
			}
			if (!Validator.IsMobileValid(mobile1))
			{
				return AmsStatusCode.STR_INVALID_MOBILE;
			}

			return "";
		}

		/// <summary>
		/// NEW Validate REgistration fields for DOB
		/// </summary>
		/// <param name="date">Date of birth</param>
		/// <param name="mobile1">Mobile number</param>
		/// <param name="mobile2">Mobile number confirmation</param>
		/// <param name="provider">Telco provider</param>
		/// <returns></returns>
		public static string validateRegistrationFields(System.DateTime date, string mobile1, string mobile2, TelcoEnum provider)
		{
			// The comparison includes the time of day against local time.
			if(date > System.DateTime.Now)
			{
				return AmsStatusCode.STR_DOB_INVALID;
			}

			if (string.IsNullOrWhiteSpace(mobile1))
			{
				return AmsStatusCode.STR_INVALID_MOBILE;
			}

			if (mobile1 != mobile2)
			{
				return AmsStatusCode.STR_MOBILES_DONT_MATCH;
			}

			if (provider == TelcoEnum.None)
			{
				return AmsStatusCode.STR_NO_PROVIDER;
			}

			return "";
		}

		// assuming email address has to be 3 chars at minimum, otherwise there's downstream issue of overflow
		public static bool isEmailValid(string email, bool checktrail = false)
		{
			if (email.Length < 3)
			{
				return false;
			}

			if (!email.Contains("@"))
			{
				return false;
			}

			string domain = email.Substring(email.IndexOf("@") + 1);
			if (domain.Length < 1)
			{
				return false;
			}

			// WSSP-501 
			if (checktrail)
			{
				// for the first imei / replacement device registration form
				// require at least 5 chars eg. a@do.jp / min shorter email is a@.ht
				if (email.Length < 5)
				{
					return false;
				}

				// require to have a domain name at least 2 chars eg. @.com is false, min shorter domain is ht
				if (domain.Length < 3)
				{
					return false;
				}

				// for the first imei / replacement device registration form
				// extra requirement in WSSP-501 - no duplicate @ / domain must ends in .ext 
				if (domain.Contains("@"))
				{
					return false;
				}

				if (!domain.Contains("."))
				{
					return false;
				}
			}

			return true;
		}

		public static bool validateGovEmail(string email)
		{
			if (email.Length < 8)
			{
				return false;
			}

			if (!email.Contains("@"))
			{
				return false;
			}

			string domain = email.Substring(email.IndexOf("@") + 1);
			if (domain.Length < 6)
			{
				return false;
			}

			if (domain != "gov.sg" && !domain.EndsWith(".gov.sg"))
			{
				return false;
			}

			return true;
		}

		public static bool validatePassPhrase(string passphrase)
		{
			// The patterns are unanchored and only need to match somewhere in the text. Only ASCII
			// letters count, and ".{8,}" needs 8 consecutive characters that are not newlines.
			Regex containNumber = new Regex(@"[0-9]+");
			Regex containChar = new Regex(@"[a-zA-Z]+");
			Regex containMin8Char = new Regex(@".{8,}");

			return containNumber.IsMatch(passphrase) && containChar.IsMatch(passphrase) && containMin8Char.IsMatch(passphrase);
		}

		//Added min and max values
		public static bool validateMaxAndMinNSN(string mobilenum, int min, int max)
		{
			// Both bounds are inclusive.
			if (mobilenum.Length >= min && mobilenum.Length <= max)
			{
				return true;
			}

			return false;
		}

		//Business Requirements: 
		//1. DateTime has to be < DateTime.now
		//2. DateTime has to be > another DateTime 100 years ago
		public static DateTime validateDOBFromInputFieldValues(string Day, string Month, string Year)
		{
			DateTime date = DateTime.MinValue;
			try
			{
				date = new DateTime(Int32.Parse(Year), Int32.Parse(Month), Int32.Parse(Day));

				return date;
			}
			catch (Exception)
			{
				return date;
			}
		}

		/// <summary>
		/// Returns null when the date is valid. Both bounds are measured from local now.
		/// </summary>
		public static string validateDOBWithRules(DateTime dateTime)
		{ 
			DateTime today = DateTime.Now;
			DateTime theDate100YearsAgo = DateTime.Now.AddYears(-100);
			if ( dateTime > today || dateTime < theDate100YearsAgo)
			{
				return AmsStatusCode.STR_INVALID_DOB;
			}

			return null;
		}





	}
}
