using System;

namespace MIRINOR.Common.Helpers
{
	public class VersionHelper
	{
		public static Version MakeVersion(string ver)
		{
			string result = "";
			string remaining = ver;
			for (int part = 0; part < 4; part++)
			{
				int dotIndex = remaining.IndexOf(".");
				if (dotIndex > 0)
				{
					result = result + remaining.Substring(0, dotIndex) + ".";
					remaining = remaining.Substring(dotIndex + 1);
				}
				else if (remaining != "")
				{
					result = result + remaining + ".";
					remaining = "";
				}
				else
				{
					result += "0.";
				}
			}

			if (result.EndsWith("."))
			{
				return new Version(result.Substring(0, result.Length - 1));
			}
			return new Version(result);
		}
	}
}
