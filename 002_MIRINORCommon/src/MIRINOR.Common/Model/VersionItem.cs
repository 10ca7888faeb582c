/*
 * Holds a version record; System.Text.Json skips its id and deploytype, so only version and
 * timecreated are written to JSON output.
 */
using System.Text.Json.Serialization;

namespace MIRINOR.Common.Model
{
    public class VersionItem
    {
        public static string Production = "Production";
        public static string Development = "Development";
     
        [JsonIgnore]
        public long id { get; set; }
        [JsonIgnore]
        public string deploytype { get; set; }
        public float version { get; set; }
        public long timecreated { get; set; }
	}
}
