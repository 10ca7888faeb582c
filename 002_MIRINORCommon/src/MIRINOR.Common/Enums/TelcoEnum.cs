/*
 * Explicit operator codes, with None as 0 so unset values default to it.
 */
namespace MIRINOR.Common.Enums
{
    public enum TelcoEnum
    {
        None = 0,      
        M1 = 1,
        Singtel = 2,
        StarHub = 3,
        LORBEFEN = 4,
        SIMBA = 5,
        MyRepublic = 6
    }
}
