/*
 * Describes an app build per platform (id, platform name, version, download location and update
 * flag) and supplies a default list of four entries, ids 1 to 4, each at version 1.0.0.0.
 */
using System.Collections.Generic;

namespace MIRINOR.Common.Model
{
    public class AppVersionItem
    {
        /// <summary>
        /// Platform names used as the ostype values of the default entries.
        /// </summary>
        public static string Android = "Android";
        public static string IOS = "iOS";
        public static string Mac = "Mac";
        public static string Windows = "Windows";
        /// <summary>
        /// Created once and placed in every list that GetDefaults returns, so a change to its
        /// fields is seen by later callers; the other three entries are new objects on each call.
        /// </summary>
        private static readonly AppVersionItem win = new AppVersionItem
        {
            ostype = Windows,
            id = 4,
            version = "1.0.0.0",
            url = "https://downloads.example/WirelessSG/WirelessSGxV3001000.zip"
        };


        public AppVersionItem()
        {
        }

        public long id { get; set; }
        public string ostype { get; set; }
        public string version { get; set; }
        public string url { get; set; }
        /// <summary>
        /// No default entry sets this, so it stays null there.
        /// </summary>
        public string forceupdate { get; set; }

        public static List<AppVersionItem> GetDefaults()
        {
            return new List<AppVersionItem>()
            {
                new AppVersionItem
                {
                    ostype = Android,
                    id=1,
                    version = "1.0.0.0",
                    url=@"https://play.google.com/store/apps/details?id=sg.gov.lorbefen.wsgapp2_android&hl=en"
                },
                new AppVersionItem
                {
                    ostype = IOS,
                    id=2,
                    version = "1.0.0.0",
                    url =@"https://apps.apple.com/sg/app/wireless-sg-new/id1449928538"
                },
                new AppVersionItem
                {
                    ostype =  Mac,
                    id=3,
                    version ="1.0.0.0",
                    url = @"https://apps.apple.com/sg/app/wireless-sg-new/id1449928544?mt=12"
                },
                win

            };
        }
    }
}
