/*
 * Always-on assertions: each check raises when its condition fails and builds a message holding
 * the caller's file, line and member. Raise turns that message into an ArgumentException through
 * Error.Raise, which notifies Error.OnNotifyError and then throws. A passing check simply returns.
 */
using System;
using System.Runtime.CompilerServices;

namespace MIRINOR.Common.Test
{
    /// <summary>
    /// FAIL FAST - ON IN DEBUG & RELEASE MODE
    /// Fail fast is best. You get notified immediately if something untoward happened.
    /// </summary>
    public class Expect
    {
        public static void AreEqual(string expected, string actual, string message = "",
            [CallerFilePath] string filename = "", [CallerMemberName] string member = "", [CallerLineNumber] int line = 0)
        {
            // Ordinal string equality, so two nulls count as equal and a difference in case fails.
            if (expected != actual)
                Raise("Expected '" + expected + "' but got '" + actual + "'", message, filename, member, line);
        }

        public static void Contains(string[] expected, string actual, bool ignoringCase = false, string message = "",
            [CallerFilePath] string filename = "", [CallerMemberName] string member = "", [CallerLineNumber] int line = 0)
        {
            foreach (var item in expected)
            {
                // Culture-sensitive comparison with optional case folding, where the first match
                // returns. For example, ['a','B'] with 'b' passes when ignoringCase is true and
                // otherwise raises "Expected 'b' to be present in 'a, B'". An empty array always
                // raises, and a null array throws NullReferenceException before any message is
                // built.
                if (string.Compare(item, actual, ignoringCase) == 0)
                    return;
            }
            var valuesString = String.Join(", ", expected);
            Raise(String.Format("Expected '{0}' to be present in '{1}'", actual, valuesString), message, filename, member, line);
        }

        public static void IsTrue(bool condition, string message = "",
            [CallerFilePath] string filename = "", [CallerMemberName] string member = "", [CallerLineNumber] int line = 0)
        {
            if (!condition)
                Raise("Expected true, but condition is false.", message, filename, member, line);
        }

        public static void IsFalse(bool condition, string message = "",
            [CallerFilePath] string filename = "", [CallerMemberName] string member = "", [CallerLineNumber] int line = 0)
        {
            if (condition)
                Raise("Expected false, but condition is true.", message, filename, member, line);
        }

        public static void IsNull(object instance, string message = "",
            [CallerFilePath] string filename = "", [CallerMemberName] string member = "", [CallerLineNumber] int line = 0)
        {
            if (instance != null)
                Raise("Expected null, but instance has a value.", message, filename, member, line);
        }

        public static void IsNotNull(object instance, string message = "",
            [CallerFilePath] string filename = "", [CallerMemberName] string member = "", [CallerLineNumber] int line = 0)
        {
            if (instance == null)
                Raise("Expected a value, but instance is null.", message, filename, member, line);
        }

        public static void IsNotNullOrEmpty(string value, string message = "",
            [CallerFilePath] string filename = "", [CallerMemberName] string member = "", [CallerLineNumber] int line = 0)
        {
            if (string.IsNullOrEmpty(value))
                Raise("Expected a value, but string is null or empty.", message, filename, member, line);
        }

        static void Raise(string error, string message, string filename, string member, int line)
        {
            string fullMessage = String.Format("{0}.\nError in {1} at line {2} in {3}.\n{4}", error, filename, line, member, message);
            Error.Raise<ArgumentException>(fullMessage);
        }
    }
}
