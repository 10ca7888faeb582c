// Stand-in for Mono.Android's Android.App: the application, activities and their lifecycle,
// dialogs and the platform DialogFragment. The stand-in device (Device/) creates and drives them
// on its main thread and shows the dialogs on its screen.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using AndroidDevice;

namespace Android.App
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ApplicationAttribute : Attribute
    {
        public bool Debuggable { get; set; }
        public Type ManageSpaceActivity { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Icon { get; set; }
        public string Label { get; set; }
        public bool MainLauncher { get; set; }
        public bool NoHistory { get; set; }
        public ScreenOrientation ScreenOrientation { get; set; }
        public string Theme { get; set; }
        public SoftInput WindowSoftInputMode { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class BroadcastReceiverAttribute : Attribute
    {
        public bool Enabled { get; set; }
        public bool Exported { get; set; }
        public string Label { get; set; }
        public string Permission { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class IntentFilterAttribute : Attribute
    {
        public IntentFilterAttribute(string[] actions) { Actions = actions; }

        public string[] Actions { get; }
    }

    public class Application : Android.Content.Context
    {
        internal static Android.Content.Context context;

        protected Application(IntPtr javaReference, JniHandleOwnership transfer) { }

        public static Android.Content.Context Context => context;

        public virtual void OnCreate() { }
    }

    public class Activity : Android.Content.Context
    {
        internal Window window;
        internal Device device;
        internal bool resumed, finished;
        private FragmentManager fragmentManager;

        public Window Window => window;

        public IWindowManager WindowManager => window.manager;

        public ScreenOrientation RequestedOrientation { get; set; }

        public View CurrentFocus => window.focused;

        public FragmentManager FragmentManager => fragmentManager ?? (fragmentManager = new FragmentManager(this));

        protected virtual void OnCreate(Bundle savedInstanceState) { }

        protected virtual void OnResume() { }

        protected virtual void OnPostResume() { }

        protected virtual void OnPause() { }

        protected virtual void OnDestroy() { }

        public virtual void OnBackPressed() => Finish();

        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults) { }

        public void SetContentView(int layoutResID)
        {
            window.content.RemoveAllViews();
            device.Res.Inflate(this, layoutResID, window.content);
        }

        public View FindViewById(int id) => window.content.Find(id);

        public T FindViewById<T>(int id) where T : View => (T)FindViewById(id);

        public void RunOnUiThread(Action action)
        {
            if (device.Looper.OnThread) action();
            else device.Post(action);
        }

        public void Finish() => device.Post(() => device.Finish(this));

        public void FinishAffinity() => device.Post(() => device.FinishAll());

        /// <summary>
        /// Creation runs OnCreate with a null bundle and goes straight on to OnResume and
        /// OnPostResume. There is no OnStart here, unlike Android, which calls OnStart between
        /// OnCreate and OnResume.
        /// </summary>
        internal void PerformCreate()
        {
            OnCreate(null);
            PerformResume();
        }

        internal void PerformResume()
        {
            resumed = true;
            OnResume();
            OnPostResume();
        }

        internal void PerformDestroy() => OnDestroy();

        internal void PerformPause()
        {
            if (resumed)
            {
                resumed = false;
                OnPause();
            }
        }
    }

    public class Dialog : Java.Lang.Object
    {
        internal readonly Android.Content.Context owner;
        internal readonly List<(string Text, Action Press)> buttons = new List<(string, Action)>();
        internal string title, message;
        internal bool cancelable = true;

        internal Dialog(Android.Content.Context context) { owner = context; }

        public void SetCancelable(bool flag) { cancelable = flag; }

        public void SetTitle(string title) { this.title = title; }

        public void Show() => Device.Of.ShowDialog(this);

        public void Dismiss() => Device.Of.DismissDialog(this);

        internal void AddButton(string text, int which, EventHandler<DialogClickEventArgs> handler)
        {
            buttons.Add((text, () => handler?.Invoke(this, new DialogClickEventArgs(which))));
        }
    }

    public class AlertDialog : Dialog
    {
        internal AlertDialog(Android.Content.Context context) : base(context) { }

        public class Builder : Java.Lang.Object
        {
            private readonly AlertDialog dialog;

            public Builder(Android.Content.Context context) { dialog = new AlertDialog(context); }

            public Builder SetTitle(string title) { dialog.title = title; return this; }

            public Builder SetMessage(string message) { dialog.message = message; return this; }

            public Builder SetMessage(Java.Lang.ICharSequence message) { dialog.message = message?.ToString(); return this; }

            public Builder SetCancelable(bool cancelable) { dialog.cancelable = cancelable; return this; }

            public Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler) { dialog.AddButton(text, -1, handler); return this; }

            public Builder SetNegativeButton(string text, EventHandler<DialogClickEventArgs> handler) { dialog.AddButton(text, -2, handler); return this; }

            /// <summary>
            /// Create hands back the one dialog the builder has been filling, so a second Create,
            /// or a setter called after it, acts on that same dialog. On Android each Create builds
            /// a new dialog from the builder's settings.
            /// </summary>
            public AlertDialog Create() => dialog;

            public AlertDialog Show()
            {
                dialog.Show();
                return dialog;
            }
        }
    }

    public class ProgressDialog : AlertDialog
    {
        public ProgressDialog(Android.Content.Context context) : base(context) { }

        public void SetMessage(string message) { this.message = message; }
    }

    public enum DateDialogTheme { Holo = 2 }

    public class DatePickerDialog : AlertDialog
    {
        /// <summary>
        /// The theme id is ignored here, while Android styles the dialog with it.
        /// </summary>
        public DatePickerDialog(Android.Content.Context context, int themeResId, IOnDateSetListener listener, int year, int monthOfYear, int dayOfMonth) : base(context)
        {
            DatePicker = new DatePicker { date = new DateTime(year, monthOfYear + 1, dayOfMonth) };
            buttons.Add(("OK", () => listener.OnDateSet(DatePicker, DatePicker.date.Year, DatePicker.date.Month - 1, DatePicker.date.Day)));
            buttons.Add(("Cancel", () => { }));
        }

        public DatePicker DatePicker { get; }

        public interface IOnDateSetListener
        {
            void OnDateSet(DatePicker view, int year, int month, int dayOfMonth);
        }
    }

    public class FragmentManager : Java.Lang.Object
    {
        internal readonly Activity activity;

        internal FragmentManager(Activity activity) { this.activity = activity; }
    }

    public class DialogFragment : Java.Lang.Object
    {
        private Activity activity;

        public Activity Activity => activity;

        /// <summary>
        /// The default gives null here, unlike Android, whose default builds a plain Dialog for the
        /// fragment's activity.
        /// </summary>
        public virtual Dialog OnCreateDialog(Bundle savedInstanceState) => null;

        /// <summary>
        /// The tag is ignored and the fragment is never added to the manager, which only supplies
        /// its activity. Android's Show adds the fragment to the manager under the tag.
        /// </summary>
        public void Show(FragmentManager manager, string tag)
        {
            Device.Of.Post(() =>
            {
                activity = manager.activity;
                OnCreateDialog(null).Show();
            });
        }
    }
}
