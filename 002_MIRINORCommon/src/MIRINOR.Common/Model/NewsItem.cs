/*
 * A news entry with a title, an image URL, a level string and start and end times held as longs.
 * HIGH_PRIORITY and NORMAL_PRIORITY are the level strings named here, and GetDefaults returns a
 * new empty list.
 */
using System.Collections.Generic;

namespace MIRINOR.Common.Model
{
    public class NewsItem
    {
        public NewsItem() { }

        public long id { get; set; }
        public string title { get; set; }
        public string description { get; set; }
        public string imageurl { get; set; }
        public string level { get; set; }
        public long timestart { get; set; }
        public long timeend { get; set; }

        public static string HIGH_PRIORITY = "High";
        public static string NORMAL_PRIORITY = "Normal";

        public static List<NewsItem> GetDefaults()
        {
            return new List<NewsItem>();
        }

    }
}
