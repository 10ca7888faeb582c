/*
 * Public fields for a Wi-Fi credential result: a status and return code, plain userid and
 * password, and enc_ variants with matching tag and nonce strings.
 */
namespace MIRINOR.Common.Model
{
    public class WifiConfigModel
    {
        public int status;
        public string retcode;
        public string userid;
        public string password;
        public string enc_userid;
        public string enc_password;
        public string errormessage;
        public string enc_userid_tag;
        public string enc_password_tag;
        public string enc_userid_nonce;
        public string enc_password_nonce;
    }
}
