/*
 * A pair of nullable strings, one id and one value.
 */
namespace MIRINOR.Common.Model
{
    public class IdValue
    {
        public string id { get; set; }
        public string value { get; set; }
    }
}
