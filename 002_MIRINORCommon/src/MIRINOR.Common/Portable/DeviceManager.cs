using System;
using MIRINOR.Common.Helpers;

namespace MIRINOR.Common.Portable
{
    /// <summary>
    /// Portable Device Manager
    /// This class manages fetching the device ID and key
    /// </summary>
    public class DeviceManager
    {
        /// <summary>
        /// Init must run before GetDeviceId or GetB64Key, which dereference dm without a null
        /// check. Only GetTransId handles a null dm.
        /// </summary>
        public static IDeviceManager dm;

        public static void Init(IDeviceManager helper)
        {
            dm = helper;
        }

        public static string GetDeviceId()
        {
            return dm.GetDeviceId();
        }

        /// <summary>
        /// Gets the B64 key for the app.
        /// </summary>
        /// <returns></returns>
        public static System.Security.SecureString GetB64Key()
        {
            return dm.GetB64Key();
        }

        public static string GetTransId()
        {
            String transId;
            // Without a manager a fixed ten-digit id is used, then padded like any other.
            if (dm == null) transId = "0537866545";
            else transId = dm.GetDeviceId(); //using deviceId as the transId of every transaction initiated from this device

            //If the device id is greater than 24 characters , we need to limit the size within 24 characters
            if (transId.Length > 24)
            {
                // The result is always 24 characters: longer ids are cut and shorter ones
                // right-padded with '0'. For example, "abc123" becomes "abc123" followed by 18
                // zeros.
                transId = transId.Substring(0, 24);
            }
            else if (transId.Length < 24)
            {
                //Append with zero and get the 24 characters
                int remainingSize = 24 - transId.Length;
                String zeroString = "";
                for (int i = 0; i < remainingSize; i++)
                {
                    zeroString = zeroString + "0";
                }
                transId = transId + zeroString;
            }

            return transId;
        }
    }
}
