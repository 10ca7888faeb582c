/*
 * Keeps one shared static array of operator contact numbers, some of them listed both with a
 * country code and in local form.
 */
namespace MIRINOR.Common.Enums
{
    public class OperatorNumbers
    {
        public static string[] contactNumbers = {
            "+6590000001",
"+6590000002",
            "90000001",
        "90000002",
        "+6590000003",
            "90000003",
            "+6590000004",
          "+6590000005"
        };
    }


}
