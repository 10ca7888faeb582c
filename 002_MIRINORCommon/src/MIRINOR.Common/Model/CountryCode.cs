/*
 * Plain data holders: CountryCode wraps a list of CountryCodeItem entries, each pairing a country
 * with its code, together with integer minimum and maximum values, and every member is a public
 * settable property.
 */
using System.Collections.Generic;

namespace MIRINOR.Common.Model
{
    public class CountryCode
    {
        public CountryCode()
        {

        }
        public long id { get; set; }
        public List<CountryCodeItem> countryCodeItems { get; set; }
        public int minimum { get; set; }
        public int maximum { get; set; }
    }

    public class CountryCodeItem
    {
        public CountryCodeItem()
        {

        }
        public long id { get; set; }
        public string country { get; set; }
        public string countrycode { get; set; }
    }
}
