/*
 * Numbers operating systems from 0, so the default value is Android.
 */
namespace MIRINOR.Common.Enums
{
    public enum OSType
    {
        Android = 0,
        iOS,
        Windows,
        Mac,
        Linux
    }
}
