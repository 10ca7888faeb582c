// The stand-in device's screen as text: the current activity, each of its views (id name, type,
// text and state), the open dialog with its buttons and the snackbar.
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Android.Text.Method;
using Android.Views;
using Android.Webkit;
using Android.Widget;
using Com.Goodiebag.Pinview;

namespace AndroidDevice
{
    internal static class Screen
    {
        internal static string Render(Device device)
        {
            var top = device.Top;
            if (top == null) return device.Crash != null ? "== the app has crashed: " + device.Crash.GetType().Name + ": " + device.Crash.Message + " ==\n" : "== the app is closed ==\n";
            var screen = new StringBuilder("== " + top.GetType().Name + " ==\n");
            Views(device, top.window.content, 0, screen);
            if (device.dialogs.Count > 0) screen.Append(device.Dialog).Append('\n');
            if (device.snackbar != null) screen.Append(device.Snackbar).Append('\n');
            return screen.ToString();
        }

        private static void Views(Device device, View view, int depth, StringBuilder screen)
        {
            screen.Append(' ', depth * 2).Append(view.GetType().Name);
            if (view.id != -1) screen.Append(" #").Append(device.Res.IdName(view.id));
            switch (view)
            {
                case TextView text:
                    screen.Append(" \"").Append(text.TransformationMethod is PasswordTransformationMethod ? new string('•', text.Text.Length) : text.Text).Append('"');
                    if (text.links != null) screen.Append(" links=").Append(string.Join(",", text.links));
                    break;
                case Pinview pin:
                    screen.Append(" \"").Append(pin.Value).Append("\" length=").Append(pin.pinLength);
                    break;
                case WebView web:
                    screen.Append(" url=").Append(web.url);
                    if (web.page != null) screen.Append(" \"").Append(Summary(web.page)).Append('"');
                    break;
                case ImageView image when image.image != null:
                    screen.Append(" drawable=").Append(image.image);
                    break;
            }
            if (view.Visibility != ViewStates.Visible) screen.Append(' ').Append(view.Visibility.ToString().ToLowerInvariant());
            if (!view.Enabled) screen.Append(" disabled");
            if (view is CheckBox box) screen.Append(box.Checked ? " checked" : " unchecked");
            if (view.background != null) screen.Append(" background=").Append(view.background);
            if (view.window == null && view.AttachedWindow?.focused == view) screen.Append(" focused");
            screen.Append('\n');
            if (view is ViewGroup group && view.Visibility != ViewStates.Gone && !(view is Pinview))
            {
                foreach (var child in group.children) Views(device, child, depth + 1, screen);
            }
        }

        private static string Summary(string html)
        {
            var text = Regex.Replace(Regex.Replace(html, "<(script|style|title)[^>]*>.*?</\\1>", "", RegexOptions.Singleline | RegexOptions.IgnoreCase), "<[^>]*>", " ");
            text = Regex.Replace(System.Net.WebUtility.HtmlDecode(text), "\\s+", " ").Trim();
            return text.Length > 60 ? text.Substring(0, 60) + "…" : text;
        }
    }
}
