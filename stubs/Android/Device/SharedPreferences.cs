// The stand-in device's shared preferences: one file per name in the data folder's shared_prefs,
// in Android's XML form. A value is read back with the type it was stored with.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Android.Content;

namespace AndroidDevice
{
    internal sealed class SharedPreferences : Java.Lang.Object, ISharedPreferences
    {
        private readonly string file;
        private readonly Dictionary<string, object> values = new Dictionary<string, object>();

        internal SharedPreferences(string file)
        {
            this.file = file;
            if (!File.Exists(file)) return;
            foreach (var e in XDocument.Load(file).Root.Elements())
            {
                var value = (string)e.Attribute("value");
                values[(string)e.Attribute("name")] = e.Name.LocalName switch
                {
                    "boolean" => bool.Parse(value),
                    "long" => long.Parse(value, CultureInfo.InvariantCulture),
                    _ => (object)e.Value,
                };
            }
        }

        public bool Contains(string key)
        {
            lock (values) return values.ContainsKey(key);
        }

        private T Get<T>(string key, T defValue)
        {
            lock (values) return values.TryGetValue(key, out var v) ? (T)v : defValue;
        }

        public bool GetBoolean(string key, bool defValue) => Get(key, defValue);
        public long GetLong(string key, long defValue) => Get(key, defValue);
        public string GetString(string key, string defValue) => Get(key, defValue);

        public ISharedPreferencesEditor Edit() => new Editor(this);

        private void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            var map = new XElement("map", values.Select(kv => kv.Value switch
            {
                string s => new XElement("string", new XAttribute("name", kv.Key), s),
                bool b => new XElement("boolean", new XAttribute("name", kv.Key), new XAttribute("value", b ? "true" : "false")),
                long l => new XElement("long", new XAttribute("name", kv.Key), new XAttribute("value", l)),
                _ => throw new InvalidCastException(kv.Value.GetType().Name),
            }));
            new XDocument(map).Save(file);
        }

        private sealed class Editor : Java.Lang.Object, ISharedPreferencesEditor
        {
            private readonly SharedPreferences owner;
            private readonly Dictionary<string, object> changes = new Dictionary<string, object>();
            private bool clear;

            internal Editor(SharedPreferences owner) { this.owner = owner; }

            private ISharedPreferencesEditor Put(string key, object value)
            {
                changes[key] = value;
                return this;
            }

            public ISharedPreferencesEditor PutBoolean(string key, bool value) => Put(key, value);
            public ISharedPreferencesEditor PutLong(string key, long value) => Put(key, value);
            /// <summary>
            /// A null string is stored here under its key, while Android treats PutString with null
            /// as removing the key.
            /// </summary>
            public ISharedPreferencesEditor PutString(string key, string value) => Put(key, value);

            public ISharedPreferencesEditor Clear()
            {
                clear = true;
                return this;
            }

            public bool Commit()
            {
                lock (owner.values)
                {
                    if (clear) owner.values.Clear();
                    foreach (var kv in changes) owner.values[kv.Key] = kv.Value;
                    owner.Save();
                }
                // Commit always reports true here and a write failure surfaces as an exception,
                // whereas Android's commit returns false when the values could not be written.
                return true;
            }
        }
    }
}
