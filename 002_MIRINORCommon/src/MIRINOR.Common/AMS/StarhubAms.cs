/*
 * Supplies another operator's settings to CommonAmsDOB. Each override returns a private field set
 * during construction, and the API password is decrypted at that point.
 */
using System;
using MIRINOR.Common.Helpers;

namespace MIRINOR.Common.AMS
{
    public class StarhubAms : CommonAmsDOB
    {
        public override String getApiPassword()
        {
            return api_password;
        }

        public override String getOperatorUri()
        {
            return essa_uri;
        }

        public override String getIOperatorTermsUrl()
        {
            return operator_terms_url;
        }

        public const String server_name = "api.wifi.starhub.net.sg";
        private String essa_uri = string.Concat("https://", server_name, "/");
        /// <summary>
        /// Decrypted through SecurityHelper.Instance each time an instance is created, and stored
        /// with an &amp;api_password= prefix so it can be appended to a query string as is.
        /// </summary>
        private String api_password = "&api_password=" + SecurityHelper.Instance.Decrypt("mbKWR5nfs4Us+K29jJKHt3NjbUm0SI2CHeHQ0XaCTF==");
        private String operator_terms_url = "https://www.lorbefen.gov.sg/programme-listing/wireless-at-sg/Wireless-at-SG-Terms-and-Conditions-of-Use";
    }
}
