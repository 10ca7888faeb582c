/*
 * SecureString extensions: copying the protected text out to an ordinary string, and appending a
 * string to it character by character.
 */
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
                // Runs even when reading throws, zeroing the unmanaged copy before freeing it.
                Marshal.ZeroFreeGlobalAllocUnicode(ptr);
            }
        }

        public static SecureString AppendString(this SecureString secureString, string stringToAdd)
        {
            for (var i = 0; i < stringToAdd.Length; i++)
            {
                secureString.AppendChar(stringToAdd[i]);
            }
            // Returns the same instance it mutated, so calls can be chained.
            return secureString;
        }
    }
}
