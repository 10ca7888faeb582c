// Stand-in for the Java side of Mono.Android (Java.Lang, Java.IO, Java.Util) and Android.Runtime.
// Java objects get a handle from a table of their own so that JNIEnv can find them again; arrays
// handed over through a Bundle (the SMS `pdus` extra) are JavaArray objects in that table.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Java.Lang
{
    public class Object
    {
        private static readonly Dictionary<IntPtr, Object> handles = new Dictionary<IntPtr, Object>();
        private static long lastHandle;
        private IntPtr handle;

        public IntPtr Handle
        {
            get
            {
                lock (handles)
                {
                    if (handle == IntPtr.Zero)
                    {
                        handle = (IntPtr)(++lastHandle);
                        handles[handle] = this;
                    }
                    return handle;
                }
            }
        }

        internal static Object FromHandle(IntPtr handle)
        {
            lock (handles)
            {
                return handles.TryGetValue(handle, out var o) ? o : throw new ArgumentException("No Java object has the handle " + handle);
            }
        }
    }

    public interface ICharSequence { }

    public sealed class Boolean : Object { }

    internal sealed class JavaArray : Object
    {
        internal readonly Array Items;
        internal JavaArray(Array items) { Items = items; }
    }
}

namespace Java.IO
{
    public class File : Java.Lang.Object
    {
        private readonly string path;

        public File(string path) { this.path = path; }

        public string AbsolutePath => System.IO.Path.GetFullPath(path);
    }
}

namespace Java.Util
{
    public enum CalendarField { Year = 1 }

    public class Calendar : Java.Lang.Object
    {
        private DateTime time;

        private Calendar(DateTime time) { this.time = time; }

        public static Calendar Instance => new Calendar(DateTime.Now);

        public long TimeInMillis => new DateTimeOffset(time).ToUnixTimeMilliseconds();

        public void Add(CalendarField field, int amount)
        {
            time = time.AddYears(amount);
        }
    }
}

namespace Android.Runtime
{
    public enum JniHandleOwnership { DoNotTransfer = 0 }

    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
    public sealed class GeneratedEnumAttribute : Attribute { }

    public static class JNIEnv
    {
        private static Array Items(IntPtr array) => ((Java.Lang.JavaArray)Java.Lang.Object.FromHandle(array)).Items;

        public static T[] GetArray<T>(IntPtr array_ptr) => Items(array_ptr).Cast<T>().ToArray();

        public static int GetArrayLength(IntPtr array_ptr) => Items(array_ptr).Length;

        public static void CopyArray(IntPtr src, byte[] dest)
        {
            Array.Copy(Items(src), dest, dest.Length);
        }
    }

    public class RaiseThrowableEventArgs : EventArgs
    {
        public RaiseThrowableEventArgs(Exception exception) { Exception = exception; }

        public Exception Exception { get; }

        public bool Handled { get; set; }
    }

    public static class AndroidEnvironment
    {
        public static event EventHandler<RaiseThrowableEventArgs> UnhandledExceptionRaiser;

        // An exception that escaped a callback of the main thread: true when a handler took it.
        internal static bool Raise(Exception e)
        {
            var args = new RaiseThrowableEventArgs(e);
            UnhandledExceptionRaiser?.Invoke(null, args);
            return args.Handled;
        }

        // A new app process starts with no handlers.
        internal static void Reset() => UnhandledExceptionRaiser = null;
    }
}
