/*
 * Gives CommonAmsDOB one operator's fixed settings by overriding its getters, each returning a
 * private field as is, so code holding the base type reads this operator's address, API password
 * and terms page.
 */
namespace MIRINOR.Common.AMS
{
    public class MyRepublicAms: CommonAmsDOB
    {
        private string essa_uri = "https://wireless-sg-app.myrepublic.net/";
        private string api_password = "";
        private string operator_terms_url = "https://myrepublic.net/sg/legal/wirelesssg-end-user-terms-and-conditions/";
        /// <summary>
        /// Public constant matching the host part of essa_uri, readable without an instance.
        /// </summary>
        public const string server_name = "wireless-sg-app.myrepublic.net";
        public override string getApiPassword()
        {
            return api_password;
        }

      
        public override string getOperatorUri()
        {
            return essa_uri;
        }


        public override string getIOperatorTermsUrl()
        {
            return operator_terms_url;
        }
    }
}
