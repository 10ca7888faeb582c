/*
 * Holds contact details for a network operator and builds a default list of four operators with
 * id, name, phone, email and website; imagestring and contactmapping stay null in every default.
 */
using System.Collections.Generic;

namespace MIRINOR.Common.Model
{
    public class ContactItem
    {
        /// <summary>
        /// Operator names used as operatorname in the defaults; compare against these fields
        /// instead of retyping the text.
        /// </summary>
        public static string M1 = "M1";
        public static string Singtel = "Singtel";
        public static string Starhub = "Starhub";
        public static string LORBEFEN = "LORBEFEN";
        public ContactItem()
        {

        }
        public long id { get; set; }
        public string operatorname { get; set; }
        public string tel { get; set; }
        public string email { get; set; }
        public string website { get; set; }
        public string imagestring { get; set; }
        public string contactmapping { get; set; }

        /// <summary>
        /// Builds a new list and new items on every call, so callers may change them freely. The
        /// ids are 1, 3, 4 and 5, so code must not take ids as consecutive or as list positions.
        /// The website values carry no scheme prefix.
        /// </summary>
        public static List<ContactItem> GetDefaults()
        {
            return new List<ContactItem>()
            {
                new ContactItem
                {
                    operatorname = M1,
                    email = "wireless@m1.com.sg",
                    id=1,
                    tel = "+65 6655 5633",
                    website = "www.m1net.com.sg/wireless-SG"
                },
                new ContactItem
                {
                    operatorname = Singtel,
                    email = "info.singtel.com/Contact-Us",
                    id = 3,
                    tel = "+65 1688",
                    website="www.singtel.com/wirelessSg"
                },
                new ContactItem
                {
                    operatorname=Starhub,
                    email="customerservice@starhub.com",
                    id =4,
                    tel=  "+65 6873 2828",
                    website="www.starhub.com/mirinor"
                },
                new ContactItem
                {
                    operatorname = LORBEFEN,
                    email=  "info@agency.example",
                    id=5,
                    tel= "70000",
                    website="www.agency.example/wireless-sg"
                }
            };
        }
    }
}
