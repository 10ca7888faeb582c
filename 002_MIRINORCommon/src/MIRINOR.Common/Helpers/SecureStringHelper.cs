using System;
using System.Runtime.InteropServices;
using System.Security;

namespace MIRINOR.Common.Helpers
{
    public static class SecureStringHelper
    {
        public static string FromSecureString(this SecureString value)
        {
            IntPtr ptr = IntPtr.Zero;
            try
            {
                ptr = Marshal.SecureStringToGlobalAllocUnicode(value);
                return Marshal.PtrToStringUni(ptr);
            }
            finally
            {
                Marshal.ZeroFreeGlobalAllocUnicode(ptr);
            }
        }

        public static SecureString AppendString(this SecureString secureString, string stringToAdd)
        {
            var s = stringToAdd;
            for (var i = 0; i < s.Length; i++)
            {
                var c = s[i];
                secureString.AppendChar(c);
            }
            return secureString;
        }
    }
}
