/*
 * Only contactNo is public; the other properties are private auto-properties, so only code inside
 * this class can read or set them.
 */
namespace MIRINOR.Common.Model
{
    public class Operator
    {
        public Operator()
        {
        }

        public string contactNo { get; set; }

        private int contactUsLogo { get; set; }

        private int drawableRes { get; set; }

        private string email { get; set; }

        private string name { get; set; }

        private string website { get; set; }

    }
}
