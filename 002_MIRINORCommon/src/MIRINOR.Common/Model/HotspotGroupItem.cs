/*
 * Groups HotspotItem records under shared location, address, coordinate and operator fields,
 * together with a range, a count and the member list. count is a separate property and is not
 * derived from items.
 */
using System.Collections.Generic;

namespace MIRINOR.Common.Model
{
    public class HotspotGroupItem
    {
        public HotspotGroupItem()
        {
        }

        public string location { get; set; }

        public string loctype { get; set; }

        public string address { get; set; }

        public string opname { get; set; }

        public string description { get; set; }

        public decimal lon { get; set; }

        public decimal lat { get; set; }


        public string postcode { get; set; }

        public double range { get; set; }

        public int count { get; set; }

        public List<HotspotItem> items { get; set; }
    }

}
