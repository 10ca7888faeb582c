using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using MIRINOR.Common.Model;
using Newtonsoft.Json;
using MIRINOR.Common.Helpers;
using MIRINOR.Common.Portable;

namespace MIRINOR.Common.Manager
{
    public class NewsManager
    {
		static List<NewsItem> news;
		static Dictionary<String, String> defaultNewsImageDict;
		static List<long> readstatus;

		static void CreateEmptyNews()
		{
			news = new List<NewsItem>();
		}


        static void InitDefaultNewsImageDict(){
			// Add throws on a duplicate key, so this must run only once, while the dictionary is
			// still null.
			if (defaultNewsImageDict == null) { defaultNewsImageDict = new Dictionary<String, String> (); }
            defaultNewsImageDict.Add("10026","00000000020.png");
            defaultNewsImageDict.Add("10025","00000000019.png");
        }

		static void InitNews()
		{
			if (news == null)
			{
				String relPath = "Content/news.json";

				String path = Path.Combine(FileNativeHelper.GetBasePath(), relPath);
				// A missing file gives an empty list rather than null, so callers can iterate.
				if (!File.Exists(path))
				{
					CreateEmptyNews();
				}
				else
				{
					using (var reader = new StreamReader(path))
					{
						// When everything is encrypted, the file text must be decrypted before
						// JSON parsing.
						if(UpgradeManager.GetIsEncryptAll()){
                            var data = SecurityHelper.Instance.DeCrypt(reader.ReadToEnd());
            				news = JsonConvert.DeserializeObject<List<NewsItem>>(data);
						}else{
            				news = JsonConvert.DeserializeObject<List<NewsItem>>(reader.ReadToEnd());
						}
					}
				}
			}
		}
    public static String GetImageNameFromNewsID(String id){
        if (defaultNewsImageDict == null) { InitDefaultNewsImageDict(); }

        if (defaultNewsImageDict.ContainsKey(id)){ return defaultNewsImageDict[id]; }
      return null;
    }
		public static void SetNews(List<NewsItem> newnews)
		{
			news = newnews;
		}

		public static List<NewsItem> GetNews()
		{
			if (news == null)
			{
				InitNews();
			}
			List<NewsItem> newnews = new List<NewsItem>();
			var now = Helpers.Helper.ToUnixDate(DateTime.Now, true);
			foreach (var item in news)
			{
				// Any level other than HIGH_PRIORITY, including null, becomes NORMAL_PRIORITY.
				// This changes the cached items themselves.
				if (item.level == null)
				{
					item.level = NewsItem.NORMAL_PRIORITY;
				}
				else
				{
					if (item.level != NewsItem.HIGH_PRIORITY)
					{
						item.level = NewsItem.NORMAL_PRIORITY;
					}
				}
				// An item is shown once its start has passed. A timeend of 0 means it never
				// expires.
				if (item.timestart <= now) {
					if(item.timeend == 0 || item.timeend > now) {
						newnews.Add(item);
					}
				} 
			}
			// Sort key is the priority digit followed by the start time as text, compared in
			// reverse, so high priority comes first and then the newest start. For example,
			// "21700000000" sorts above "11800000000". Start times only order correctly when they
			// have the same number of digits.
			newnews.Sort((x, y) => (GetPriorityNo(y.level) + y.timestart.ToString()).CompareTo(GetPriorityNo(x.level) + x.timestart.ToString()));
			return newnews;
		}

		public static string GetPriorityNo(string priority)
		{
			if (priority == NewsItem.HIGH_PRIORITY)
			{
				return "2";
			} else
			{
				return "1";
			}
		}

		private static void LoadReadStatus()
		{
			if (readstatus == null)
			{
				String json = PreferenceHelper.GetValueOrDefault<String>("newsread", "");
				// An empty stored value means nothing has been marked read yet.
				if (json != "")
				{
					readstatus = JsonConvert.DeserializeObject<List<long>>(json);
				}
				else
				{
					readstatus = new List<long>();
				}
			}
		}

		public static void MarkRead(long id)
		{
			LoadReadStatus();
			// Skipping known ids keeps the list free of duplicates and avoids a needless
			// preference write.
			if (!readstatus.Contains(id))
			{
				readstatus.Add(id);
				PreferenceHelper.AddOrUpdateValue("newsread", JsonConvert.SerializeObject(readstatus));
			}
		}

		public static int GetUnreadCount()
		{
			InitNews();
			LoadReadStatus();

			int count = 0;
			var now = Helpers.Helper.ToUnixDate(DateTime.Now, true);
			// Uses the same visibility window as GetNews, so the count matches the items listed.
			foreach (var item in news)
			{
				if (item.timestart <= now)
				{
					if (item.timeend == 0 || item.timeend > now)
					{
						if (!readstatus.Contains(item.id))
						{
							count++;
						}
					}
				}
			}
			return count;
		}
		public static bool IsRead(long id) {
			LoadReadStatus();

			return (readstatus.Contains(id));
		}
    }
}
