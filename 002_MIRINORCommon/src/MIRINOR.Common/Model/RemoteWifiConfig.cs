/*
 * A username and password pair held as plain string properties.
 */
namespace MIRINOR.Common.Model
{
    public class RemoteWifiConfig
    {
        public string username { get; set; }
        public string password { get; set; }
    }
}
