/*
 * Terms text stored with a numeric id.
 */
namespace MIRINOR.Common.Model
{
    public class TOCItem
    {
        public TOCItem() { }

        public long id { get; set; }
        public string terms { get; set; }


    }
}
