/*
 * Supplies the shared date-of-birth client's three settings as fixed values held in fields. These
 * are an HTTPS base URI built from server_name with a trailing slash, the API password and the
 * operator terms URL.
 */
using System;

namespace MIRINOR.Common.AMS
{
    public class M1AmsDOB : CommonAmsDOB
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

        public const String server_name = "web.m1net.com.sg";
        private String essa_uri = string.Concat("https://", server_name, "/");
        private String api_password = "";
        private String operator_terms_url = "https://www.lorbefen.gov.sg/programme-listing/wireless-at-sg/Wireless-at-SG-Terms-and-Conditions-of-Use";
    }
}
