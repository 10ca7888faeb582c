/*
 * Reports the OS type as a string, unlike the OSType enum used by IFileNativeHelper.
 */
namespace MIRINOR.Common.Portable
{
    public interface IGetWebResponseHelper
    {
        string OsType();
    }
}
