// The stand-in device's resources: the app's Resource class (Resource.designer.cs) maps names to ids,
// and the app's output folder holds Resources/layout/NAME.xml, Resources/values/*.xml and Assets/.
// Inflating builds the views by tag (a dotted tag by its full class name), with their id, text,
// visibility, state and drawables. A missing layout, id, string or drawable is an error.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Android.Content;
using Android.Views;
using Android.Widget;

namespace AndroidDevice
{
    internal sealed class Resources
    {
        private static readonly XNamespace android = "http://schemas.android.com/apk/res/android";
        private static readonly Type[] viewTypes = typeof(View).Assembly.GetTypes().Where(t => typeof(View).IsAssignableFrom(t)).ToArray();
        private readonly Dictionary<string, Dictionary<string, int>> ids = new Dictionary<string, Dictionary<string, int>>();
        private readonly Dictionary<string, string> strings = new Dictionary<string, string>();
        private readonly string folder;

        internal Resources(Assembly app, string appFolder)
        {
            folder = Path.Combine(appFolder, "Resources");
            var resource = app.GetTypes().FirstOrDefault(t => t.Name == "Resource" && t.GetNestedType("Layout") != null)
                ?? throw new InvalidOperationException(app.GetName().Name + " has no Resource class");
            foreach (var kind in resource.GetNestedTypes())
            {
                ids[kind.Name.ToLowerInvariant()] = kind.GetFields(BindingFlags.Public | BindingFlags.Static)
                    .Where(f => f.FieldType == typeof(int)).ToDictionary(f => f.Name, f => (int)f.GetValue(null));
            }
            foreach (var file in Directory.GetFiles(Path.Combine(folder, "values"), "*.xml"))
            {
                foreach (var s in XDocument.Load(file).Root.Elements("string"))
                {
                    strings[(string)s.Attribute("name")] = s.Value.Replace("\\'", "'").Replace("\\\"", "\"").Replace("\\n", "\n");
                }
            }
        }

        internal int Id(string kind, string name) =>
            ids.TryGetValue(kind, out var names) && names.TryGetValue(name, out var id) ? id
                : throw new InvalidOperationException("Resource not found: @" + kind + "/" + name);

        internal string Name(int id, params string[] kinds)
        {
            foreach (var kind in kinds)
            {
                if (ids.TryGetValue(kind, out var names))
                {
                    var name = names.FirstOrDefault(n => n.Value == id).Key;
                    if (name != null) return name;
                }
            }
            throw new InvalidOperationException("Resource not found: #0x" + id.ToString("x8") + " (" + string.Join("/", kinds) + ")");
        }

        internal string IdName(int id) => id == Android.Resource.Id.Content ? "android:content" : Name(id, "id");

        internal string DrawableName(int id) => Name(id, "drawable", "mipmap");

        /// <summary>
        /// The framework OK string is fixed to "OK" in this stub, while Android gives it in the
        /// device's language.
        /// </summary>
        internal string String(int id) => id == Android.Resource.String.Ok ? "OK" : String(Name(id, "string"));

        private string String(string name) =>
            strings.TryGetValue(name, out var s) ? s : throw new InvalidOperationException("Resource not found: @string/" + name);

        private string Text(string value) => value.StartsWith("@string/") ? String(value.Substring(8)) : value;

        internal View Inflate(Context context, int layoutId, ViewGroup root)
        {
            var view = Build(context, Layout(Name(layoutId, "layout")));
            if (root == null) return view;
            root.AddView(view);
            return root;
        }

        private XElement Layout(string name)
        {
            var file = Directory.GetFiles(Path.Combine(folder, "layout"))
                .FirstOrDefault(f => string.Equals(Path.GetFileNameWithoutExtension(f), name, StringComparison.OrdinalIgnoreCase))
                ?? throw new InvalidOperationException("Layout not found: Resources/layout/" + name + ".xml");
            return XDocument.Load(file).Root;
        }

        private View Build(Context context, XElement e)
        {
            if (e.Name.LocalName == "include")
            {
                var layout = (string)e.Attribute("layout");
                var included = Build(context, Layout(layout.Substring(layout.IndexOf('/') + 1)));
                if (e.Attribute(android + "id") is XAttribute includeId) included.id = Id("id", includeId.Value.Substring(includeId.Value.IndexOf('/') + 1));
                return included;
            }
            var tag = e.Name.LocalName;
            // A tag with no matching view class gives a ViewGroup when it has children, or a View
            // otherwise. Android's inflater throws for an unknown class.
            var type = viewTypes.FirstOrDefault(t => tag.Contains('.') ? string.Equals(t.FullName, tag, StringComparison.OrdinalIgnoreCase) : t.Name == tag)
                ?? (e.HasElements ? typeof(ViewGroup) : typeof(View));
            var view = (View)Activator.CreateInstance(type, true);
            // Only layout_height is read, and a size such as 16dp becomes 16 unscaled. Android
            // converts dp and sp to pixels by the display density.
            view.LayoutParameters = new ViewGroup.LayoutParams { Height = Size((string)e.Attribute(android + "layout_height")) };
            foreach (var a in e.Attributes())
            {
                var value = a.Value;
                switch (a.Name.LocalName)
                {
                    case "id" when a.Name.Namespace == android:
                        view.id = Id("id", value.Substring(value.IndexOf('/') + 1));
                        break;
                    case "text" when view is TextView text:
                        text.Text = Text(value);
                        break;
                    case "visibility":
                        view.Visibility = value == "gone" ? ViewStates.Gone : value == "invisible" ? ViewStates.Invisible : ViewStates.Visible;
                        break;
                    case "enabled":
                        view.Enabled = value != "false";
                        break;
                    case "focusable":
                        view.Focusable = value != "false";
                        break;
                    case "checked" when view is CheckBox box:
                        box.Checked = value == "true";
                        break;
                    case "src" when view is ImageView image:
                        image.image = Drawable(value);
                        break;
                    case "background":
                        view.background = Drawable(value);
                        break;
                    case "pinLength" when view is Com.Goodiebag.Pinview.Pinview pin:
                        pin.pinLength = int.Parse(value);
                        break;
                }
            }
            if (view is ViewGroup group)
            {
                foreach (var child in e.Elements())
                {
                    group.AddView(Build(context, child));
                }
            }
            return view;
        }

        // @drawable/NAME or @mipmap/NAME must exist; colours are not drawables of the app.
        private string Drawable(string value)
        {
            foreach (var kind in new[] { "drawable", "mipmap" })
            {
                if (value.StartsWith("@" + kind + "/"))
                {
                    var name = value.Substring(kind.Length + 2);
                    Id(kind, name);
                    return name;
                }
            }
            return null;
        }

        private static int Size(string value)
        {
            if (value == null || value == "match_parent" || value == "fill_parent") return -1;
            if (value == "wrap_content") return -2;
            return int.TryParse(new string(value.TakeWhile(char.IsDigit).ToArray()), out var n) ? n : -2;
        }
    }
}
