/*
 * Loads and caches the country code data the same way ContactManager loads contacts. It reads
 * Content/countrycodes.json on first use unless SetCountryCodes already supplied data, and
 * decrypts first when GetIsEncryptAll is true. There is no default fallback: a missing file throws
 * from the StreamReader constructor and leaves the cache null.
 */
using Newtonsoft.Json;
using System.IO;
using MIRINOR.Common.Model;
using MIRINOR.Common.Portable;
using MIRINOR.Common.Helpers;

namespace MIRINOR.Common.Manager
{
	public class CountryCodeManager
	{
        static CountryCode countryList;

        public static void SetCountryCodes(CountryCode newcountries)
        {
            countryList = newcountries;
        }

        static void InitCountryCodes()
        {
            if (countryList == null)
            {
				//get from local content
				string path = "Content/countrycodes.json";
                var fullpath = Path.Combine(FileNativeHelper.GetBasePath(), path);
				using (StreamReader r = new StreamReader(fullpath))
				{
                    if (UpgradeManager.GetIsEncryptAll())
                    {
                        countryList = JsonConvert.DeserializeObject<CountryCode>(SecurityHelper.Instance.DeCrypt(r.ReadToEnd()));
                    }
                    else
                    {
                        countryList = JsonConvert.DeserializeObject<CountryCode>(r.ReadToEnd());
                    }
				}
            }
        }

        public static CountryCode GetCountryCodes()
        {
            if (countryList == null)
            {
                InitCountryCodes();
            }
            return countryList;
        }
    }
}
