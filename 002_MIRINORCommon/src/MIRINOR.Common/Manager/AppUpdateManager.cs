/*
 * Checks a server-hosted version list against the running app's version for one operating system.
 * The static uos field holds the OS type last passed to a public method, and GetServerVersion
 * filters on it, so each entry point sets uos before fetching. GetServerVersion downloads
 * appversions.txt under UpgradeManager.urlpath, deserializes it as a JSON list and caches the
 * first entry whose ostype matches. HasNewAppVersion, HasMajorUpdate and GetUpdateUrl read that
 * cache. CheckUpdateUrl compares a given URL with the built-in default entry, and
 * IsForceUpdateEnabled fetches the list again without touching the cache.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using MIRINOR.Common.Enums;
using MIRINOR.Common.Helpers;
using MIRINOR.Common.Model;
using MIRINOR.Common.Portable;

namespace MIRINOR.Common.Manager
{
	public class AppUpdateManager
	{
		/// <summary>
		/// OS filter shared by all methods here; it is compared to each entry's ostype through
		/// ToString().ToLower(), so it must be set before GetServerVersion runs.
		/// </summary>
		public static OSType uos;

		/// <summary>
		/// Cached matching server entry; it stays null until a fetch finds a match, and a later
		/// failed or unmatched fetch leaves the earlier value in place.
		/// </summary>
		static AppVersionItem serverversion;
		/// <summary>
		/// Uses the cached entry if one exists, otherwise fetches once. It returns true only when
		/// the server version compares strictly greater, so equal versions and a failed fetch both
		/// give false.
		/// </summary>
		public static bool HasNewAppVersion(OSType os, string curversion)
		{
			uos = os;

			var serverVersion=GetServerVersion();
			if(serverVersion!=null)
			{
				// A missing server version string becomes "" before parsing.
				var svversion = VersionHelper.MakeVersion(serverversion.version?? "");
				var cversion = VersionHelper.MakeVersion(curversion);
				if (svversion.CompareTo(cversion) > 0)
				{
					return true;
				}
			}
            return false;
		}

		/// <summary>
		/// With force false a cached entry is returned without any network call. Any exception,
		/// such as a failed request, invalid JSON or an entry with null ostype, yields null. A list
		/// with no entry for uos also yields null.
		/// </summary>
		public static AppVersionItem GetServerVersion(bool force= false)
		{
			try
			{
				//if versions are cached and not forcing, return cached versions
				if (!force)
				{
					if(serverversion!=null)
					{
						return serverversion;
					}
				}
				

				string stringUrl = UpgradeManager.urlpath + "/appversions.txt";
				
				DebugLog.Log(stringUrl, DebugLogLevel.TRACE);

				var response = WebHelper.GetwebResponse(stringUrl);

				DebugLog.Log(response, DebugLogLevel.TRACE);

				List<AppVersionItem> items = JsonConvert.DeserializeObject<List<AppVersionItem>>(response);
				if(items != null)
				{
					foreach(var item in items)
					{
						// Lowercasing both sides makes the OS match case-insensitive, so "Android"
						// and "android" both select the same entry.
						if(item.ostype.ToLower() == uos.ToString().ToLower())
						{
							serverversion = item;
							return serverversion;
						}
					}

				}
                return null;
            }
			catch(Exception)
			{
                return null;
            }

		}

		/// <summary>
		/// Returns "" until a GetServerVersion call has cached an entry, so call a version check
		/// first.
		/// </summary>
		public static string GetUpdateUrl()
		{
            if (serverversion != null)
			{
				return serverversion.url;
			}

			return "";
		}

		/// <summary>
		/// Runs only on Wi-Fi and always forces a refetch. If that fetch fails, an earlier cached
		/// entry is still compared. Only the leading number counts: server "3.0.1" against current
		/// "2.9" gives 3 &gt; 2, true; "2.10" against "2.9" gives 2 &gt; 2, false.
		/// </summary>
		public static bool HasMajorUpdate(OSType os, string curversion)
		{
			uos = os;
            //check only when it wifi connected
            if (NetInfo.IsWiFiConnected)
            {
                GetServerVersion(true);
                if (serverversion != null)
                {
                    int majorVersion = GetMajorVersion(serverversion.version);
                    int curMajorVersion = GetMajorVersion(curversion);


                    if (majorVersion > curMajorVersion)
                    {
                        return true;
                    }
                }
            }
			return false;
		}

        /// <summary>
        /// Splits on '.' with empty parts dropped and parses the first part, so ".4.1" reads 4. A
        /// non-numeric first part leaves mv at 0.
        /// </summary>
        static int GetMajorVersion(string version)
        {
            int mv;
            String[] arrSplit = version.Split(new Char[] {'.'}, StringSplitOptions.RemoveEmptyEntries);
            int.TryParse(arrSplit[0], out mv);

            return mv;
        }

		/// <summary>
		/// Checks updateUrl against the default URL for the OS from AppVersionItem.GetDefaults, not
		/// the server list. A non-empty updateUrl that is not an absolute URI makes the Uri
		/// constructor throw. A missing or empty default URL gives false.
		/// </summary>
		public static bool CheckUpdateUrl(OSType os, string updateUrl)
		{
			uos = os;
			//convert to url
			Uri srcUrl = null;
			if(!string.IsNullOrEmpty(updateUrl))
			{
				srcUrl = new Uri(updateUrl);
			}
			Uri chkUrl = null;

			//get check url
			var versions = AppVersionItem.GetDefaults();
			foreach(var item in versions)
			{
				if(item.ostype.ToLower().Equals(uos.ToString().ToLower()))
				{
					if(string.IsNullOrEmpty(item.url))
					{
						break;
					}
					else
					{
						chkUrl = new Uri(item.url);
						break;
					}
				}
			}
			
			bool isOk=false;
			if(chkUrl!=null && srcUrl !=null && chkUrl.Scheme==srcUrl.Scheme && chkUrl.Authority==srcUrl.Authority && chkUrl.Segments.Length==srcUrl.Segments.Length)
			{
				//same scheme and host; compare the path segments
				isOk = true;
				for(int i=0;i< chkUrl.Segments.Length -1; i++)
				{
					if(chkUrl.Segments[i]!= srcUrl.Segments[i])
					{
						isOk = false;
						break;
					}
				}
			}
			
			return isOk;

		}

        /// <summary>
        /// Downloads the list on every call and neither reads nor updates the cache. The first
        /// entry for the OS decides. forceupdate must be exactly "True", so "true" gives false. A
        /// deserialization error or a missing entry also gives false.
        /// </summary>
        public static bool IsForceUpdateEnabled(OSType os)
        {
			uos = os;
            string stringUrl = UpgradeManager.urlpath+"/appversions.txt";

            var response = WebHelper.GetwebResponse(stringUrl);

            try
            {
                List<AppVersionItem> items = JsonConvert.DeserializeObject<List<AppVersionItem>>(response);
                foreach(var item in items)
                {
					if (item.ostype.ToLower() == uos.ToString().ToLower()){
						if(item.forceupdate == "True")
						{
							return true;
						}
						return false;
					}
                }
            }
            catch(Exception)
            {
                //no versions could be read: the request failed, or the body is empty or not JSON
            }

            return false;
        }
    }
   
}
