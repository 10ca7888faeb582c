/*
 * Bundles one update payload: hotspots, FAQs, contacts, news, operators, country codes and a
 * version string. Terms and privacy arrive here as plain strings rather than TOCItem or
 * PrivacyItem objects.
 */
using System.Collections.Generic;

namespace MIRINOR.Common.Model
{
    public class UpdateModel
    {
		public UpdateModel() { }
		public List<HotspotItem> hotspots {get;set;}
        public List<FaqItem> faqs { get; set; }
        public List<ContactItem> contacts { get; set; }
        public List<NewsItem> news { get; set; }
        public string version { get; set; }
        public CountryCode countrycodes { get; set; }
        public List<ESSAOperatorsItem> essaoperators { get; set; }
        public string toc { get; set; }
        public string privacy { get; set; }
        
    }
}
