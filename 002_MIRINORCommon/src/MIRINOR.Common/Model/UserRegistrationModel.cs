/*
 * Public fields for one registration, combining identity inputs such as nric, dob, mobile and
 * provider with status code, message and success code fields.
 */
using MIRINOR.Common.Enums;

namespace MIRINOR.Common.Model
{
    public class UserRegistrationModel
    {
        public string transid;
        public string statuscode;
        public int revStatusCode;
        public string statusmessage;
        public string nric;
        public string dob;
        public string mobile;
        public TelcoEnum provider;
        public string successcode;
        public bool isnew;
    }
}
