// Stand-in for Mono.Android's Android.Content, Android.OS, Android.Net, Android.Provider,
// Android.Telephony, Android.Text, Android.Util and Android.Graphics types that the app calls. Their
// state lives on the stand-in device (Device/): its data folder, its network and its permissions.
// SMS pdus are the device's own form: the UTF-8 bytes of the sender, a zero byte, then the body.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using AndroidDevice;

namespace Android
{
    public sealed class Manifest
    {
        public sealed class Permission
        {
            public const string AccessCoarseLocation = "android.permission.ACCESS_COARSE_LOCATION";
            public const string AccessFineLocation = "android.permission.ACCESS_FINE_LOCATION";
            public const string ReadSms = "android.permission.READ_SMS";
            public const string ReceiveSms = "android.permission.RECEIVE_SMS";
        }
    }

    public sealed class Resource
    {
        public sealed class Id
        {
            public const int Content = 0x01020002;
        }

        public sealed class String
        {
            public const int Ok = 0x0104000a;
        }
    }
}

namespace Android.Content
{
    public abstract class Context : Java.Lang.Object
    {
        public const string ConnectivityService = "connectivity";
        public const string InputMethodService = "input_method";

        public Context ApplicationContext => Android.App.Application.Context;

        public string PackageName => Device.Of.PackageName;

        public Res.AssetManager Assets => Device.Of.Assets;

        public ContentResolver ContentResolver => Device.Of.Resolver;

        public Java.IO.File FilesDir => Device.Of.FilesDir;

        public ISharedPreferences GetSharedPreferences(string name, FileCreationMode mode) => Device.Of.Preferences(name);

        public Java.Lang.Object GetSystemService(string name)
        {
            switch (name)
            {
                case ConnectivityService: return new Android.Net.ConnectivityManager();
                case InputMethodService: return new Android.Views.InputMethods.InputMethodManager();
                default: return null;
            }
        }

        public void StartActivity(Intent intent) => Device.Of.StartActivity(intent);

        public Intent RegisterReceiver(BroadcastReceiver receiver, IntentFilter filter)
        {
            Device.Of.RegisterReceiver(this, receiver, filter);
            // This always gives null here, while Android returns the last sticky broadcast that
            // matches the filter, if there is one.
            return null;
        }

        public void UnregisterReceiver(BroadcastReceiver receiver) => Device.Of.UnregisterReceiver(receiver);

        public void GrantUriPermission(string toPackage, Android.Net.Uri uri, ActivityFlags modeFlags)
        {
            // The mode flags are ignored here; only the package and the uri are kept, joined by a
            // space.
            Device.Of.UriGrants.Add(toPackage + " " + uri);
        }
    }

    public enum FileCreationMode { Private = 0 }

    [Flags]
    public enum ActivityFlags { GrantReadUriPermission = 1 }

    public sealed class ContentResolver : Java.Lang.Object
    {
        internal ContentResolver() { }
    }

    public class Intent : Java.Lang.Object
    {
        public const string ActionSend = "android.intent.action.SEND";
        public const string ExtraEmail = "android.intent.extra.EMAIL";
        public const string ExtraStream = "android.intent.extra.STREAM";
        public const string ExtraSubject = "android.intent.extra.SUBJECT";

        internal readonly Type Component;
        internal readonly Dictionary<string, object> extras = new Dictionary<string, object>();
        internal ActivityFlags flags;
        internal string type;

        public Intent(Context packageContext, Type type) { Component = type; }

        public Intent(string action) { Action = action; }

        public string Action { get; }

        /// <summary>
        /// The bundle wraps the intent's own dictionary, so extras put later show through it, while
        /// Android hands back a copy of the extras.
        /// </summary>
        public Android.OS.Bundle Extras => extras.Count == 0 ? null : new Android.OS.Bundle(extras);

        public static Intent CreateChooser(Intent target, string title)
        {
            var chooser = new Intent("android.intent.action.CHOOSER");
            chooser.extras["android.intent.extra.INTENT"] = target;
            chooser.extras["android.intent.extra.TITLE"] = title;
            return chooser;
        }

        public Intent PutExtra(string name, string value) { extras[name] = value; return this; }

        public Intent PutExtra(string name, string[] value) { extras[name] = value; return this; }

        public Intent PutExtra(string name, Android.OS.IParcelable value) { extras[name] = value; return this; }

        public Intent SetFlags(ActivityFlags flags) { this.flags = flags; return this; }

        public Intent SetType(string type) { this.type = type; return this; }
    }

    public class IntentFilter : Java.Lang.Object
    {
        internal readonly string Action;

        public IntentFilter(string action) { Action = action; }
    }

    public abstract class BroadcastReceiver : Java.Lang.Object
    {
        public abstract void OnReceive(Context context, Intent intent);
    }

    public class DialogClickEventArgs : EventArgs
    {
        internal readonly int which;

        internal DialogClickEventArgs(int which) { this.which = which; }
    }

    public interface ISharedPreferences
    {
        bool Contains(string key);
        ISharedPreferencesEditor Edit();
        bool GetBoolean(string key, bool defValue);
        long GetLong(string key, long defValue);
        string GetString(string key, string defValue);
    }

    public interface ISharedPreferencesEditor
    {
        ISharedPreferencesEditor Clear();
        bool Commit();
        ISharedPreferencesEditor PutBoolean(string key, bool value);
        ISharedPreferencesEditor PutLong(string key, long value);
        ISharedPreferencesEditor PutString(string key, string value);
    }
}

namespace Android.Content.PM
{
    public enum Permission { Denied = -1, Granted = 0 }

    public enum ScreenOrientation { Portrait = 1 }
}

namespace Android.Content.Res
{
    public sealed class AssetManager : Java.Lang.Object
    {
        private readonly string folder;

        internal AssetManager(string folder) { this.folder = folder; }

        public Stream Open(string fileName)
        {
            var path = Path.Combine(folder, fileName);
            if (!File.Exists(path))
            {
                throw new FileNotFoundException("No asset " + fileName, fileName);
            }
            return File.OpenRead(path);
        }
    }
}

namespace Android.OS
{
    public enum BuildVersionCodes { P = 28 }

    public static class Build
    {
        public static class VERSION
        {
            /// <summary>
            /// This is fixed at P (28) here, whatever the host is, while Android reports the
            /// running system's level.
            /// </summary>
            public static BuildVersionCodes SdkInt => BuildVersionCodes.P;
        }
    }

    public sealed class Bundle : Java.Lang.Object
    {
        private readonly Dictionary<string, object> values;

        internal Bundle(Dictionary<string, object> values) { this.values = values; }

        /// <summary>
        /// Only values that are Java.Lang.Object come back, so a string or string array put with
        /// PutExtra gives null here. Mono.Android returns a string as a Java.Lang.String.
        /// </summary>
        public Java.Lang.Object Get(string key) => values.TryGetValue(key, out var v) ? v as Java.Lang.Object : null;
    }

    public interface IBinder { }

    public interface IParcelable { }
}

namespace Android.Net
{
    public class Uri : Java.Lang.Object, Android.OS.IParcelable
    {
        private readonly string uri;

        internal Uri(string uri) { this.uri = uri; }

        public override string ToString() => uri;
    }

    public enum ConnectivityType { Wifi = 1 }

    public class ConnectivityManager : Java.Lang.Object
    {
        internal ConnectivityManager() { }

        public NetworkInfo ActiveNetworkInfo => Device.Of.Online ? new NetworkInfo() : null;
    }

    public class NetworkInfo : Java.Lang.Object
    {
        internal NetworkInfo() { }

        /// <summary>
        /// Here the network is always connected and always Wifi, while Android reports the actual
        /// network's state and type.
        /// </summary>
        public bool IsConnected => true;

        public ConnectivityType Type => ConnectivityType.Wifi;
    }
}

namespace Android.Net.Wifi
{
    internal sealed class WifiNamespace { }
}

namespace Android.Provider
{
    public static class Settings
    {
        public static class Secure
        {
            public const string AndroidId = "android_id";

            /// <summary>
            /// Only the Android id answers here, and every other setting name gives null, while
            /// Android returns values for its other known settings as well.
            /// </summary>
            public static string GetString(Android.Content.ContentResolver resolver, string name) =>
                name == AndroidId ? Device.Of.AndroidId : null;
        }
    }
}

namespace Android.Telephony
{
    public class SmsMessage : Java.Lang.Object
    {
        private SmsMessage(string from, string body)
        {
            DisplayOriginatingAddress = from;
            DisplayMessageBody = body;
        }

        public string DisplayMessageBody { get; }

        public string DisplayOriginatingAddress { get; }

        public static SmsMessage CreateFromPdu(byte[] pdu)
        {
            int zero = Array.IndexOf(pdu, (byte)0);
            return new SmsMessage(Encoding.UTF8.GetString(pdu, 0, zero), Encoding.UTF8.GetString(pdu, zero + 1, pdu.Length - zero - 1));
        }

        internal static byte[] Pdu(string from, string body) =>
            Encoding.UTF8.GetBytes(from).Concat(new byte[] { 0 }).Concat(Encoding.UTF8.GetBytes(body)).ToArray();
    }
}

namespace Android.Util
{
    public static class Log
    {
        public static int Debug(string tag, string msg)
        {
            var line = "D/" + tag + ": " + msg;
            var log = Device.Current?.Log;
            if (log != null) lock (log) log.Add(line);
            return line.Length;
        }
    }
}

namespace Android.Text
{
    public interface ISpanned : Java.Lang.ICharSequence { }

    public static class Html
    {
        public static ISpanned FromHtml(string source) => new Spanned(source);
    }

    // Text with its markup taken out; the links stay with it.
    internal sealed class Spanned : Java.Lang.Object, ISpanned
    {
        internal readonly string[] Links;
        private readonly string text;

        internal Spanned(string html)
        {
            Links = Regex.Matches(html, "<a\\s+href=\"([^\"]*)\"", RegexOptions.IgnoreCase).Select(m => WebUtility.HtmlDecode(m.Groups[1].Value)).ToArray();
            // Only <br> becomes a line break here and whitespace stays as written. Android's
            // Html.FromHtml collapses whitespace and also breaks lines for paragraphs and other
            // block tags.
            text = WebUtility.HtmlDecode(Regex.Replace(Regex.Replace(html, "<br\\s*/?>", "\n", RegexOptions.IgnoreCase), "<[^>]*>", ""));
        }

        public override string ToString() => text;
    }
}

namespace Android.Text.Method
{
    public interface IMovementMethod { }

    public interface ITransformationMethod { }

    public class LinkMovementMethod : Java.Lang.Object, IMovementMethod
    {
        private LinkMovementMethod() { }

        public static IMovementMethod Instance { get; } = new LinkMovementMethod();
    }

    public class PasswordTransformationMethod : Java.Lang.Object, ITransformationMethod
    {
        private PasswordTransformationMethod() { }

        public static PasswordTransformationMethod Instance { get; } = new PasswordTransformationMethod();
    }
}

namespace Android.Graphics
{
    public class Rect : Java.Lang.Object
    {
        public int Bottom;
        public int Top;
    }
}

namespace Android.Graphics.Drawables
{
    internal sealed class DrawablesNamespace { }
}

namespace Android.Appwidget
{
    internal sealed class AppwidgetNamespace { }
}

namespace Android.Views.Autofill
{
    internal sealed class AutofillNamespace { }
}
