/*
 * One FAQ entry with its category and an index kept as a string; UpdateModel carries these in its
 * faqs list.
 */
namespace MIRINOR.Common.Model
{
    public class FaqItem
    {
        public FaqItem()
        {
        }

        public long id { get; set; }
        public string category { get; set; }
        public string index { get; set; }
        public string question { get; set; }
        public string answer { get; set; }
    }
}
