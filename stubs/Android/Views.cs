// Stand-in for Mono.Android's Android.Views, Android.Views.InputMethods, Android.Widget and
// Android.Webkit types that the app calls. Views form a tree inside their activity's window on the
// stand-in device's screen (1080x1920, an 800 px soft keyboard while a text field has the focus).
// Like Android, a view that is on the screen may only be changed from the main thread.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Text.Method;
using Android.Widget;
using AndroidDevice;

namespace Android.Views
{
    public enum ViewStates { Visible = 0, Invisible = 4, Gone = 8 }

    [Flags]
    public enum SoftInput { AdjustResize = 16 }

    [Flags]
    public enum WindowManagerFlags { Fullscreen = 1024 }

    public interface IWindowManager { }

    internal sealed class CalledFromWrongThreadException : Exception
    {
        internal CalledFromWrongThreadException() : base("Only the original thread that created a view hierarchy can touch its views.") { }
    }

    public class Window : Java.Lang.Object
    {
        internal const int ScreenHeight = 1920, StatusBarHeight = 63, KeyboardHeight = 800;

        private sealed class Manager : Java.Lang.Object, IWindowManager { }

        private sealed class Token : Java.Lang.Object, IBinder { }

        internal readonly Activity activity;
        internal readonly Device device;
        internal readonly FrameLayout content;
        internal readonly ViewTreeObserver observer = new ViewTreeObserver();
        internal readonly IWindowManager manager = new Manager();
        internal readonly IBinder token = new Token();
        internal View focused;
        internal bool keyboard;
        internal WindowManagerFlags flags;
        internal SoftInput softInput;
        private bool layoutPending;

        internal Window(Activity activity, Device device)
        {
            this.activity = activity;
            this.device = device;
            content = new FrameLayout { id = Android.Resource.Id.Content, window = this, LayoutParameters = new ViewGroup.LayoutParams { Height = -1 } };
        }

        public void SetFlags(WindowManagerFlags flags, WindowManagerFlags mask)
        {
            this.flags = (this.flags & ~mask) | (flags & mask);
            ScheduleLayout();
        }

        public void SetSoftInputMode(SoftInput mode) { softInput = mode; }

        internal bool Alive => !activity.finished && device == Device.Current;

        internal void Focus(View view)
        {
            var old = focused;
            if (old == view) return;
            focused = view;
            old?.RaiseFocusChange(false);
            view?.RaiseFocusChange(true);
            bool showKeyboard = view != null && view.TakesText;
            if (keyboard != showKeyboard)
            {
                keyboard = showKeyboard;
                ScheduleLayout();
            }
        }

        internal void ScheduleLayout()
        {
            if (layoutPending) return;
            layoutPending = true;
            device.Post(() =>
            {
                layoutPending = false;
                if (Alive) observer.DispatchGlobalLayout();
            });
        }
    }

    public sealed class ViewTreeObserver : Java.Lang.Object
    {
        public event EventHandler GlobalLayout;

        internal void DispatchGlobalLayout() => GlobalLayout?.Invoke(this, EventArgs.Empty);
    }

    public class LayoutInflater : Java.Lang.Object
    {
        private readonly Context context;

        internal LayoutInflater(Context context) { this.context = context; }

        public View Inflate(int resource, ViewGroup root) => Device.Of.Res.Inflate(context, resource, root);
    }

    public class View : Java.Lang.Object
    {
        internal int id = -1;
        internal ViewGroup parent;
        internal Window window;
        internal string background;
        private ViewStates visibility;
        private bool enabled = true;
        private ViewTreeObserver detachedObserver;

        public event EventHandler Click;

        public event EventHandler<FocusChangeEventArgs> FocusChange;

        public ViewStates Visibility
        {
            get => visibility;
            set { CheckThread(); visibility = value; Changed(); }
        }

        public bool Enabled
        {
            get => enabled;
            set { CheckThread(); enabled = value; }
        }

        public bool Focusable { get; set; }

        public bool Clickable { get; set; }

        public bool LongClickable { get; set; }

        public ViewGroup.LayoutParams LayoutParameters { get; internal set; }

        public View RootView
        {
            get
            {
                var v = this;
                while (v.parent != null) v = v.parent;
                return v;
            }
        }

        /// <summary>
        /// Height comes from the layout parameters, then the parent, then the screen height, not
        /// from a measure and layout pass as on Android, where it is zero until the view has been
        /// laid out.
        /// </summary>
        public int Height => LayoutParameters != null && LayoutParameters.Height >= 0 ? LayoutParameters.Height
            : parent != null ? parent.Height : Window.ScreenHeight;

        public IBinder WindowToken => AttachedWindow?.token;

        public ViewTreeObserver ViewTreeObserver => AttachedWindow?.observer ?? (detachedObserver ?? (detachedObserver = new ViewTreeObserver()));

        /// <summary>
        /// Only Top and Bottom are set and Left and Right keep their earlier values, whereas
        /// Android fills all four sides.
        /// </summary>
        public void GetWindowVisibleDisplayFrame(Rect outRect)
        {
            var w = AttachedWindow;
            outRect.Top = w == null || (w.flags & WindowManagerFlags.Fullscreen) != 0 ? 0 : Window.StatusBarHeight;
            outRect.Bottom = Window.ScreenHeight - (w != null && w.keyboard ? Window.KeyboardHeight : 0);
        }

        public void RequestLayout() => Changed();

        public virtual bool PerformClick()
        {
            if (Click == null) return false;
            Click(this, EventArgs.Empty);
            return true;
        }

        public bool RequestFocus()
        {
            var w = AttachedWindow;
            if (w == null || !Focusable || !Shown) return false;
            w.Focus(this);
            return true;
        }

        public void ClearFocus()
        {
            var w = AttachedWindow;
            if (w != null && w.focused == this) w.Focus(null);
        }

        public void SetBackgroundResource(int resid)
        {
            CheckThread();
            background = Device.Of.Res.DrawableName(resid);
        }

        public T FindViewById<T>(int id) where T : View => (T)Find(id);

        internal virtual View Find(int id) => this.id == id ? this : null;

        internal virtual bool TakesText => false;

        internal Window AttachedWindow => RootView.window is Window w && w.Alive ? w : null;

        internal bool Shown => visibility == ViewStates.Visible && (parent == null || parent.Shown);

        internal void CheckThread()
        {
            var w = AttachedWindow;
            if (w != null && !w.device.Looper.OnThread) throw new CalledFromWrongThreadException();
        }

        internal void Changed() => AttachedWindow?.ScheduleLayout();

        internal void RaiseFocusChange(bool hasFocus) => FocusChange?.Invoke(this, new FocusChangeEventArgs(hasFocus));

        public class FocusChangeEventArgs : EventArgs
        {
            internal FocusChangeEventArgs(bool hasFocus) { HasFocus = hasFocus; }

            public bool HasFocus { get; }
        }
    }

    public class ViewGroup : View
    {
        internal readonly List<View> children = new List<View>();

        public View GetChildAt(int index) => index >= 0 && index < children.Count ? children[index] : null;

        internal void AddView(View child)
        {
            child.parent = this;
            children.Add(child);
            Changed();
        }

        internal void RemoveAllViews()
        {
            var w = AttachedWindow;
            if (w?.focused != null && Contains(w.focused)) w.Focus(null);
            foreach (var child in children) child.parent = null;
            children.Clear();
            Changed();
        }

        internal void RemoveView(View child)
        {
            var w = AttachedWindow;
            if (w?.focused != null && (w.focused == child || (child is ViewGroup g && g.Contains(w.focused)))) w.Focus(null);
            children.Remove(child);
            child.parent = null;
            Changed();
        }

        private bool Contains(View view)
        {
            for (var v = view.parent; v != null; v = v.parent)
            {
                if (v == this) return true;
            }
            return false;
        }

        internal override View Find(int id) => base.Find(id) ?? children.Select(c => c.Find(id)).FirstOrDefault(v => v != null);

        public class LayoutParams : Java.Lang.Object
        {
            public int Height { get; set; }
        }
    }
}

namespace Android.Views.InputMethods
{
    [Flags]
    public enum HideSoftInputFlags { }

    public class InputMethodManager : Java.Lang.Object
    {
        internal InputMethodManager() { }

        public bool HideSoftInputFromWindow(IBinder windowToken, HideSoftInputFlags flags)
        {
            var activity = Device.Of.ActivityOf(windowToken);
            if (activity == null || !activity.window.keyboard) return false;
            activity.window.keyboard = false;
            activity.window.ScheduleLayout();
            return true;
        }
    }
}

namespace Android.Widget
{
    using Android.Views;

    public class TextView : View
    {
        private string text = "";
        internal string[] links;
        internal bool cursorVisible = true;

        public string Text
        {
            get => text;
            set { CheckThread(); text = value ?? ""; links = null; Changed(); }
        }

        public bool LinksClickable { get; set; }

        public IMovementMethod MovementMethod { get; set; }

        public ITransformationMethod TransformationMethod { get; set; }

        /// <summary>
        /// The buffer type is ignored here; only the text and any links of a Spanned are kept.
        /// </summary>
        public void SetText(Java.Lang.ICharSequence text, BufferType type)
        {
            Text = text?.ToString();
            links = (text as Android.Text.Spanned)?.Links;
        }

        public void SetCursorVisible(bool visible) { cursorVisible = visible; }

        public enum BufferType { Spannable = 1 }
    }

    public class EditText : TextView
    {
        internal int selection;

        internal EditText() { Focusable = true; }

        internal override bool TakesText => true;

        public void SetSelection(int index)
        {
            if (index < 0 || index > Text.Length) throw new IndexOutOfRangeException("setSelection " + index + " out of range");
            selection = index;
        }
    }

    public class Button : TextView { }

    public class CheckBox : Button
    {
        private bool isChecked;

        public bool Checked
        {
            get => isChecked;
            set { CheckThread(); isChecked = value; }
        }

        public override bool PerformClick()
        {
            Checked = !Checked;
            return base.PerformClick();
        }
    }

    public class ImageView : View
    {
        internal string image;

        public void SetImageResource(int resId)
        {
            CheckThread();
            image = Device.Of.Res.DrawableName(resId);
        }
    }

    public class LinearLayout : ViewGroup { }

    public class FrameLayout : ViewGroup { }

    public class DatePicker : View
    {
        internal DateTime date;

        public bool CalendarViewShown { get; set; }

        public bool SpinnersShown { get; set; }

        /// <summary>
        /// No bound by default here, while Android's DatePicker starts with fixed default minimum
        /// and maximum years.
        /// </summary>
        public long MaxDate { get; set; } = long.MaxValue;

        public long MinDate { get; set; } = long.MinValue;
    }

    public enum ToastLength { Long = 1 }

    public class Toast : Java.Lang.Object
    {
        private readonly string text;

        private Toast(string text) { this.text = text; }

        /// <summary>
        /// The context and duration are ignored here; Android uses the duration to choose how long
        /// the toast shows.
        /// </summary>
        public static Toast MakeText(Context context, string text, ToastLength duration) => new Toast(text);

        public void Show() => Device.Of.ShowToast(text);
    }
}

namespace Android.Webkit
{
    using Android.Views;

    public class WebView : View
    {
        internal string url, page;
        internal WebViewClient client;

        public WebSettings Settings { get; } = new WebSettings();

        /// <summary>
        /// Only pages under the asset prefix are read; any other URL is just recorded and the
        /// WebViewClient is never called, whereas Android loads the page and reports its progress
        /// to the client.
        /// </summary>
        public void LoadUrl(string url)
        {
            const string assets = "file:///android_asset/";
            this.url = url;
            if (url.StartsWith(assets))
            {
                using (var reader = new StreamReader(Device.Of.Assets.Open(url.Substring(assets.Length))))
                {
                    page = reader.ReadToEnd();
                }
            }
            Changed();
        }

        public void SetWebViewClient(WebViewClient client) { this.client = client; }
    }

    public class WebSettings : Java.Lang.Object
    {
        internal WebSettings() { }

        public bool DomStorageEnabled { get; set; }

        public bool JavaScriptEnabled { get; set; }
    }

    public class WebViewClient : Java.Lang.Object { }
}
