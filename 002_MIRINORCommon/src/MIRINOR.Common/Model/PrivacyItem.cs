/*
 * Privacy policy text stored with a numeric id.
 */
namespace MIRINOR.Common.Model
{    
    public class PrivacyItem
    {
        public PrivacyItem() { }

        public long id { get; set; }
        public string policy { get; set; }

    }
    
}
