/*
 * Version record whose id and deploytype are marked JsonIgnore, so Newtonsoft.Json reads and
 * writes only version, size and timecreated.
 */
using Newtonsoft.Json;

namespace MIRINOR.Common.Model
{
    public class DevPrdtVersionItem
    {
        public static string Production = "Production";
        public static string Development = "Development";
        public DevPrdtVersionItem()
        {

        }

        [JsonIgnore]
        public long id { get; set; }
        [JsonIgnore]
        public string deploytype { get; set; }
        public string version { get; set; }
        public string size { get; set; }
        public long timecreated { get; set; }
    }
}
