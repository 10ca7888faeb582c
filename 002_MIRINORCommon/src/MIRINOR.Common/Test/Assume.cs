/*
 * Debug-build counterparts of the Expect checks: each method forwards its arguments to the
 * matching Expect method, so a failed assumption throws the same ArgumentException, but only in
 * builds where the calling code defines DEBUG.
 */
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;

namespace MIRINOR.Common.Test
{
    /// <summary>
    /// Debug-only assumptions: calls to these methods are compiled out
    /// unless the DEBUG symbol is defined.
    /// </summary>
    public class Assume
    {
        /// <summary>
        /// Because of Conditional, the call and the evaluation of its arguments are removed from
        /// callers compiled without DEBUG, so arguments must not have side effects that the program
        /// relies on.
        /// </summary>
        [Conditional("DEBUG")]
        public static void AreEqual(string expected, string actual, string message = "",
      [CallerFilePath] string filename = "", [CallerMemberName] string member = "", [CallerLineNumber] int line = 0)
        {
            // The caller-info values filled in at the Assume call site are passed on explicitly,
            // so a failure reports the original caller's file, member and line instead of this
            // class.
            Expect.AreEqual(expected, actual, message, filename, member, line);
        }

        /// <summary>
        /// ignoringCase is passed through to string.Compare in Expect.Contains.
        /// </summary>
        [Conditional("DEBUG")]
        public static void Contains(string[] expected, string actual, bool ignoringCase = false, string message = "",
      [CallerFilePath] string filename = "", [CallerMemberName] string member = "", [CallerLineNumber] int line = 0)
        {
            Expect.Contains(expected, actual, ignoringCase, message, filename, member, line);
        }

        [Conditional("DEBUG")]
        public static void IsTrue(bool condition, string message = "",
      [CallerFilePath] string filename = "", [CallerMemberName] string member = "", [CallerLineNumber] int line = 0)
        {
            Expect.IsTrue(condition, message, filename, member, line);
        }

        [Conditional("DEBUG")]
        public static void IsFalse(bool condition, string message = "",
      [CallerFilePath] string filename = "", [CallerMemberName] string member = "", [CallerLineNumber] int line = 0)
        {
            Expect.IsFalse(condition, message, filename, member, line);
        }

        [Conditional("DEBUG")]
        public static void IsNull(object instance, string message = "",
      [CallerFilePath] string filename = "", [CallerMemberName] string member = "", [CallerLineNumber] int line = 0)
        {
            Expect.IsNull(instance, message, filename, member, line);
        }

        [Conditional("DEBUG")]
        public static void IsNotNull(object instance, string message = "",
      [CallerFilePath] string filename = "", [CallerMemberName] string member = "", [CallerLineNumber] int line = 0)
        {
            Expect.IsNotNull(instance, message, filename, member, line);
        }

        /// <summary>
        /// Only null and empty fail; a whitespace-only string passes.
        /// </summary>
        [Conditional("DEBUG")]
        public static void IsNotNullOrEmpty(string value, string message = "",
      [CallerFilePath] string filename = "", [CallerMemberName] string member = "", [CallerLineNumber] int line = 0)
        {
            Expect.IsNotNullOrEmpty(value, message, filename, member, line);
        }
    }
}
