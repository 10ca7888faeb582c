namespace MIRINOR.Droid
{
    public class WirelessSGConfig
    {
        public static bool AutoRegisterUserToAms = true;
        public static int OtpRetries = 5; //number of times to allow entering the OTP
        public static int OtpResendWaitTime = 30; // in seconds
        /// <summary>
        /// Passed to RegisterPortableNatives.Init by WirelessSGApp.Init.
        /// </summary>
        public static bool initPref = false;
        public static bool UseInternalEmail = true;
        public static bool UseOptionalExternalEmail = false;
        public static bool validateGovEmailAddress = true;
    }
}
