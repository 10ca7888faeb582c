// The stand-in Android device that runs the app: its main thread, its screen (activities, dialogs,
// snackbar, toasts), its data folder (shared preferences, files, the device id, the permissions
// granted), its network, Play services and SMS. A driver (the console in stubs/Device, or tests) boots
// the app and uses it through the members below, as a user would.
using System;
using System.Collections.Generic;
using Stopwatch = System.Diagnostics.Stopwatch;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Threading;
using System.Xml.Linq;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.Support.Design.Widget;
using Android.Views;
using Android.Widget;

namespace AndroidDevice
{
    public enum PlayServicesMode { Ok, Resolvable, Fail }

    public sealed class DialogInfo
    {
        internal DialogInfo(string kind, string title, string message, string[] buttons)
        {
            Kind = kind;
            Title = title;
            Message = message;
            Buttons = buttons;
        }

        public string Kind { get; }
        public string Title { get; }
        public string Message { get; }
        public string[] Buttons { get; }

        public override string ToString() =>
            "[" + Kind + "] " + (Title != null ? Title + ": " : "") + Message + string.Concat(Buttons.Select(b => " [" + b + "]"));
    }

    // What the app writes to the console goes to the device's log (I/mono-stdout), as on Android.
    internal sealed class LogWriter : TextWriter
    {
        private readonly Device device;
        private readonly System.Text.StringBuilder line = new System.Text.StringBuilder();

        internal LogWriter(Device device) { this.device = device; }

        public override System.Text.Encoding Encoding => System.Text.Encoding.UTF8;

        public override void Write(char value)
        {
            lock (line)
            {
                if (value != '\n')
                {
                    line.Append(value);
                    return;
                }
                lock (device.Log) device.Log.Add("I/mono-stdout: " + line.ToString().TrimEnd('\r'));
                line.Clear();
            }
        }
    }

    public sealed class Device : IDisposable
    {
        private static Device current;

        internal readonly List<Activity> activities = new List<Activity>();
        internal readonly List<Dialog> dialogs = new List<Dialog>();
        internal Snackbar snackbar;
        private readonly List<(Context Context, BroadcastReceiver Receiver, IntentFilter Filter)> receivers = new List<(Context, BroadcastReceiver, IntentFilter)>();
        private readonly Dictionary<string, SharedPreferences> preferences = new Dictionary<string, SharedPreferences>();
        private readonly Dictionary<string, bool> permissions = new Dictionary<string, bool>(); // granted, or denied once
        private Assembly app;
        private TextWriter console;
        private int busyBefore;
        private XElement manifest;

        public Device(string dataDir)
        {
            DataDir = Path.GetFullPath(dataDir);
            Directory.CreateDirectory(DataDir);
            var saved = Path.Combine(DataDir, "permissions");
            if (File.Exists(saved))
            {
                foreach (var line in File.ReadAllLines(saved))
                {
                    var parts = line.Split(' ');
                    permissions[parts[1]] = parts[0] == "granted";
                }
            }
        }

        public static Device Current => current;

        internal static Device Of => current ?? throw new InvalidOperationException("No device is running the app.");

        public string DataDir { get; }

        public bool Online { get; set; } = true;

        public PlayServicesMode PlayServices { get; set; }

        public bool Running { get; private set; }

        public Exception Crash { get; private set; }

        public List<string> Toasts { get; } = new List<string>();

        public List<string> Log { get; } = new List<string>();

        internal Looper Looper { get; private set; }

        internal Resources Res { get; private set; }

        internal AssetManager Assets { get; private set; }

        internal string PackageName { get; private set; }

        internal ContentResolver Resolver { get; } = new ContentResolver();

        internal HashSet<string> UriGrants { get; } = new HashSet<string>();

        internal Java.IO.File FilesDir
        {
            get
            {
                var path = Path.Combine(DataDir, "files");
                Directory.CreateDirectory(path);
                return new Java.IO.File(path);
            }
        }

        internal string AndroidId
        {
            get
            {
                var path = Path.Combine(DataDir, "android_id");
                if (!File.Exists(path)) File.WriteAllText(path, Convert.ToHexString(RandomNumberGenerator.GetBytes(8)).ToLowerInvariant());
                return File.ReadAllText(path);
            }
        }

        // ---- Boot and shutdown ----

        public Device Boot(string appAssemblyPath) => Boot(Assembly.LoadFrom(appAssemblyPath));

        // Starts the app's process: its [Application] class, then its MainLauncher activity.
        public Device Boot(Assembly appAssembly)
        {
            if (Interlocked.CompareExchange(ref current, this, null) != null) throw new InvalidOperationException("Another device is running.");
            app = appAssembly;
            var folder = Path.GetDirectoryName(app.Location);
            try
            {
                Res = new Resources(app, folder);
            }
            catch
            {
                current = null;
                throw;
            }
            Assets = new AssetManager(Path.Combine(folder, "Assets"));
            var manifestFile = Path.Combine(folder, "Properties", "AndroidManifest.xml");
            manifest = File.Exists(manifestFile) ? XDocument.Load(manifestFile).Root : null;
            PackageName = (string)manifest?.Attribute("package") ?? app.GetName().Name;
            Android.Runtime.AndroidEnvironment.Reset();
            busyBefore = BusyThreads();
            Looper = new Looper(Uncaught);
            console = Console.Out;
            Console.SetOut(new LogWriter(this));
            Running = true;
            Post(() =>
            {
                var types = app.GetTypes();
                var appType = types.FirstOrDefault(t => typeof(Application).IsAssignableFrom(t) && t.IsDefined(typeof(ApplicationAttribute)));
                // Without a class marked [Application], no Application is made and
                // Application.Context stays null, unlike Android, which always gives the app an
                // Application context.
                var application = appType == null ? null
                    : (Application)Activator.CreateInstance(appType, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null,
                        new object[] { IntPtr.Zero, Android.Runtime.JniHandleOwnership.DoNotTransfer }, null);
                Application.context = application;
                application?.OnCreate();
                // Exactly one MainLauncher activity must exist here or Single throws, while an
                // Android manifest may list several launcher activities, or none.
                var main = types.Single(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
                Launch(new Intent(application, main));
            });
            WaitIdle();
            return this;
        }

        public void Dispose()
        {
            if (current != this) return;
            Running = false;
            Looper.Quit();
            lock (activities) activities.Clear();
            Console.SetOut(console);
            current = null;
        }

        internal void Post(Action action) => Looper.Post(action);

        private void Uncaught(Exception e)
        {
            bool handled;
            try
            {
                handled = Running && Android.Runtime.AndroidEnvironment.Raise(e);
            }
            catch (Exception inHandler)
            {
                e = inHandler;
                handled = false;
            }
            if (handled) return;
            Crash = e;
            lock (Log) Log.Add("E/AndroidRuntime: FATAL EXCEPTION: main " + e);
            Running = false;
            foreach (var a in activities) a.finished = true;
            lock (activities) activities.Clear();
            dialogs.Clear();
            snackbar = null;
        }

        // ---- Activities ----

        internal Activity Top => activities.LastOrDefault();

        internal void StartActivity(Intent intent)
        {
            if (intent.Action == "android.intent.action.CHOOSER")
            {
                // The system's chooser: what the target intent hands over, and no app on this device to take it.
                var target = (Intent)intent.extras["android.intent.extra.INTENT"];
                var chooser = new Dialog(null) { title = (string)intent.extras["android.intent.extra.TITLE"],
                    message = target.Action + " " + target.type + ": " + string.Join(", ", target.extras.Select(e => e.Key.Substring(e.Key.LastIndexOf('.') + 1) + "=" + (e.Value is string[] a ? string.Join(";", a) : e.Value))) };
                chooser.buttons.Add(("Cancel", () => { }));
                Post(() => ShowDialog(chooser));
                return;
            }
            // The message is Android's, but Android throws ActivityNotFoundException here, not
            // InvalidOperationException.
            if (intent.Component == null) throw new InvalidOperationException("No Activity found to handle Intent { act=" + intent.Action + " }");
            Post(() => Launch(intent));
        }

        private void Launch(Intent intent)
        {
            if (!Running) return;
            var previous = Top;
            previous?.PerformPause();
            var activity = (Activity)Activator.CreateInstance(intent.Component, true);
            activity.device = this;
            activity.window = new Window(activity, this);
            lock (activities) activities.Add(activity);
            activity.PerformCreate();
            if (previous != null && previous.GetType().GetCustomAttribute<ActivityAttribute>()?.NoHistory == true) Finish(previous);
        }

        internal void Finish(Activity activity)
        {
            if (!activities.Contains(activity)) return;
            bool top = Top == activity;
            activity.PerformPause();
            activity.finished = true;
            activity.PerformDestroy();
            ReleaseReceivers(activity);
            lock (activities) activities.Remove(activity);
            dialogs.RemoveAll(d => d.owner == activity);
            if (snackbar?.view.AttachedWindow == null) snackbar = null;
            // Finishing the last activity stops the app here and drops its dialogs, while on
            // Android the process can outlive its last activity.
            if (activities.Count == 0)
            {
                Running = false;
                dialogs.Clear();
            }
            else if (top)
            {
                Top.PerformResume();
            }
        }

        internal void FinishAll()
        {
            foreach (var activity in activities.ToArray().Reverse()) Finish(activity);
        }

        internal Activity ActivityOf(Android.OS.IBinder token) => activities.FirstOrDefault(a => a.window.token == token);

        // ---- Dialogs, snackbar, toasts ----

        internal void ShowDialog(Dialog dialog)
        {
            if (!dialogs.Contains(dialog)) dialogs.Add(dialog);
        }

        internal void DismissDialog(Dialog dialog) => dialogs.Remove(dialog);

        internal void ShowSnackbar(Snackbar bar) => snackbar = bar;

        internal void ShowToast(string text)
        {
            lock (Toasts) Toasts.Add(text);
        }

        // ---- Permissions ----

        private static string Permission(string name) =>
            name.Contains('.') ? name : "android.permission." + name.ToUpperInvariant();

        internal bool IsGranted(string permission) => permissions.TryGetValue(permission, out var granted) && granted;

        internal bool ShouldShowRationale(string permission) => permissions.TryGetValue(permission, out var granted) && !granted;

        private bool Declared(string permission) =>
            manifest == null || manifest.Elements("uses-permission").Any(p => (string)p.Attribute(XName.Get("name", "http://schemas.android.com/apk/res/android")) == permission);

        private void SetPermission(string permission, bool granted)
        {
            permissions[permission] = granted;
            File.WriteAllLines(Path.Combine(DataDir, "permissions"), permissions.Select(p => (p.Value ? "granted " : "denied ") + p.Key));
        }

        // The system's permission dialog: Allow or Deny answers the activity's OnRequestPermissionsResult.
        internal void RequestPermissions(Activity activity, string[] asked, int requestCode)
        {
            void Answer() => activity.OnRequestPermissionsResult(requestCode, asked,
                asked.Select(p => IsGranted(p) ? Android.Content.PM.Permission.Granted : Android.Content.PM.Permission.Denied).ToArray());
            var ask = asked.Where(p => !IsGranted(p) && Declared(p)).ToArray();
            if (ask.Length == 0)
            {
                Post(Answer);
                return;
            }
            var dialog = new Dialog(null) { title = "Permission", message = "Allow the app to use " + string.Join(", ", ask.Select(p => p.Substring(p.LastIndexOf('.') + 1))) + "?", cancelable = false };
            dialog.buttons.Add(("Allow", () => { foreach (var p in ask) SetPermission(p, true); Answer(); }));
            dialog.buttons.Add(("Deny", () => { foreach (var p in ask) SetPermission(p, false); Answer(); }));
            Post(() => ShowDialog(dialog));
        }

        // ---- Storage ----

        internal ISharedPreferences Preferences(string name)
        {
            lock (preferences)
            {
                if (!preferences.TryGetValue(name, out var p))
                {
                    preferences[name] = p = new SharedPreferences(Path.Combine(DataDir, "shared_prefs", name + ".xml"));
                }
                return p;
            }
        }

        internal Android.Net.Uri ContentUri(string authority, string path)
        {
            bool declared = manifest == null || manifest.Descendants("provider")
                .Any(p => ((string)p.Attribute(XName.Get("authorities", "http://schemas.android.com/apk/res/android")) ?? "").Split(';').Contains(authority));
            if (!declared) throw new ArgumentException("Couldn't find meta-data for provider with authority " + authority);
            // Here only the file's bare name follows the authority, while FileProvider puts the
            // name of the matching paths entry before the path relative to it.
            return new Android.Net.Uri("content://" + authority + "/" + Path.GetFileName(path));
        }

        // ---- SMS ----

        internal void RegisterReceiver(Context context, BroadcastReceiver receiver, IntentFilter filter)
        {
            lock (receivers) receivers.Add((context, receiver, filter));
        }

        internal void UnregisterReceiver(BroadcastReceiver receiver)
        {
            lock (receivers)
            {
                // Android throws IllegalArgumentException with this message, while this stub
                // throws System's ArgumentException.
                if (receivers.RemoveAll(r => r.Receiver == receiver) == 0) throw new ArgumentException("Receiver not registered: " + receiver.GetType().FullName);
            }
        }

        // As Android does when an activity is destroyed: what it left registered is unregistered and logged as leaked.
        private void ReleaseReceivers(Activity activity)
        {
            lock (receivers)
            {
                foreach (var (context, receiver, filter) in receivers.Where(r => r.Context == activity).ToList())
                {
                    lock (Log) Log.Add("E/ActivityThread: Activity " + activity.GetType().FullName + " has leaked IntentReceiver " + receiver.GetType().FullName + ". Are you missing a call to unregisterReceiver()?");
                    receivers.Remove((context, receiver, filter));
                }
            }
        }

        private void Broadcast(Intent intent)
        {
            if (!Running || !IsGranted(Android.Manifest.Permission.ReceiveSms)) return;
            foreach (var (context, receiver, filter) in receivers.ToArray())
            {
                if (filter.Action == intent.Action && !(context is Activity a && a.finished)) receiver.OnReceive(context, intent);
            }
            foreach (var type in app.GetTypes().Where(t => t.IsDefined(typeof(BroadcastReceiverAttribute))
                && t.GetCustomAttributes<IntentFilterAttribute>().Any(f => f.Actions.Contains(intent.Action))))
            {
                ((BroadcastReceiver)Activator.CreateInstance(type, true)).OnReceive(Application.Context, intent);
            }
        }

        // ---- The driver: what a user does and sees ----

        public T Run<T>(Func<T> func)
        {
            if (Looper.OnThread) return func();
            T result = default;
            Exception error = null;
            using (var done = new ManualResetEventSlim())
            {
                Post(() =>
                {
                    try { result = func(); }
                    catch (Exception e) { error = e; }
                    finally { done.Set(); }
                });
                if (!done.Wait(30000)) throw new TimeoutException("The main thread does not answer.");
            }
            if (error != null) throw error;
            return result;
        }

        public void Run(Action action) => Run(() => { action(); return 0; });

        public Activity CurrentActivity => Run(() => Top);

        // Starts an activity of the app, as `am start` does, and returns it.
        public Activity Start(Type activity) => Run(() =>
        {
            Launch(new Intent(Application.Context, activity));
            return Top;
        });

        public DialogInfo Dialog => Run(() => dialogs.LastOrDefault() is Dialog d
            ? new DialogInfo(d.GetType().Name, d.title, d is DatePickerDialog p ? p.DatePicker.date.ToString("yyyy-MM-dd") : d.message, d.buttons.Select(b => b.Text).ToArray())
            : null);

        public DialogInfo Snackbar => Run(() => snackbar is Snackbar s
            ? new DialogInfo("Snackbar", null, s.text, s.actionText == null ? new string[0] : new[] { s.actionText })
            : null);

        // The view with this id name on the current activity's screen.
        public View View(string id) => Run(() =>
        {
            var top = Top ?? throw new InvalidOperationException("The app is not running.");
            return top.window.content.Find(Res.Id("id", id)) ?? throw new InvalidOperationException("No view " + id + " on the screen.");
        });

        private View Touchable(string id)
        {
            var view = View(id);
            return Run(() =>
            {
                if (dialogs.Count > 0) throw new InvalidOperationException("A dialog covers the screen.");
                if (!view.Shown) throw new InvalidOperationException(id + " is not visible.");
                return view;
            });
        }

        public void Tap(string id)
        {
            var view = Touchable(id);
            Post(() =>
            {
                if (!view.Enabled) return;
                view.RequestFocus();
                view.PerformClick();
            });
            WaitIdle();
        }

        public void Type(string id, string text)
        {
            var view = Touchable(id);
            if (!view.Enabled || !view.Focusable || !(view is EditText || view is Com.Goodiebag.Pinview.Pinview)) throw new InvalidOperationException("Cannot type into " + id + ".");
            Post(() =>
            {
                view.RequestFocus();
                if (view is Com.Goodiebag.Pinview.Pinview pin)
                {
                    pin.typing = true;
                    try { pin.Value = text; } finally { pin.typing = false; }
                }
                else
                {
                    ((TextView)view).Text = text;
                }
            });
            WaitIdle();
        }

        public void PressButton(string text)
        {
            var press = Run<Action>(() =>
            {
                if (dialogs.LastOrDefault() is Dialog d)
                {
                    var button = d.buttons.FirstOrDefault(b => string.Equals(b.Text, text, StringComparison.OrdinalIgnoreCase));
                    if (button.Text == null) throw new InvalidOperationException("The dialog has no button " + text + ".");
                    return () => { button.Press(); DismissDialog(d); };
                }
                if (snackbar is Snackbar s && string.Equals(s.actionText, text, StringComparison.OrdinalIgnoreCase))
                {
                    return () => { snackbar = null; s.action(s.view); };
                }
                throw new InvalidOperationException("No button " + text + " on the screen.");
            });
            Post(press);
            WaitIdle();
        }

        public void PickDate(int year, int month, int day)
        {
            Run(() =>
            {
                var picker = (dialogs.LastOrDefault() as DatePickerDialog)?.DatePicker ?? throw new InvalidOperationException("No date picker on the screen.");
                var ms = new DateTimeOffset(new DateTime(year, month, day)).ToUnixTimeMilliseconds();
                ms = Math.Min(Math.Max(ms, picker.MinDate), picker.MaxDate);
                picker.date = DateTimeOffset.FromUnixTimeMilliseconds(ms).LocalDateTime.Date;
            });
            PressButton("OK");
        }

        public void Back()
        {
            Post(() =>
            {
                if (dialogs.LastOrDefault() is Dialog d)
                {
                    if (d.cancelable) DismissDialog(d);
                }
                else
                {
                    Top?.OnBackPressed();
                }
            });
            WaitIdle();
        }

        public void ReceiveSms(string from, string text)
        {
            var intent = new Intent("android.provider.Telephony.SMS_RECEIVED");
            intent.extras["pdus"] = new Java.Lang.JavaArray(new Java.Lang.Object[] { new Java.Lang.JavaArray(Android.Telephony.SmsMessage.Pdu(from, text)) });
            intent.extras["format"] = "3gpp";
            Post(() => Broadcast(intent));
            WaitIdle();
        }

        public void Grant(string permission)
        {
            permission = Permission(permission);
            if (!Declared(permission)) throw new InvalidOperationException("The app has not requested " + permission + ".");
            Run(() => SetPermission(permission, true));
        }

        public void Wait(double seconds)
        {
            Thread.Sleep(TimeSpan.FromSeconds(seconds));
            WaitIdle();
        }

        // Returns once the main thread has nothing left to do and no background work is running.
        public void WaitIdle(int timeoutMs = 30000)
        {
            var clock = Stopwatch.StartNew();
            for (int quiet = 0; quiet < 5; quiet = Settled() ? quiet + 1 : 0)
            {
                if (clock.ElapsedMilliseconds > timeoutMs) throw new TimeoutException("The device did not settle.");
                Thread.Sleep(10);
            }
        }

        // Background work shows as pool threads busy beyond those busy before the app started, or as an
        // open progress dialog, which the app shows while its work runs.
        private bool Settled() => Looper.Idle && ThreadPool.PendingWorkItemCount == 0 && BusyThreads() <= busyBefore
            && !dialogs.ToArray().Any(d => d is ProgressDialog);

        private static int BusyThreads()
        {
            ThreadPool.GetMaxThreads(out int max, out _);
            ThreadPool.GetAvailableThreads(out int available, out _);
            return max - available;
        }

        public string Screen() => Run(() => AndroidDevice.Screen.Render(this));
    }
}
