/*
 * Keeps settings in a private SharedPreferences file chosen by name and supports only bool,
 * DateTime and string. Writes pick the editor call from the value's runtime type, and reads pick
 * it from the requested T; a DateTime is held as its ToBinary long. Each write call commits
 * synchronously and returns Commit's result.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using MIRINOR.Common.Portable;

namespace MIRINOR.Droid.Common.Portable
{
    public class AndroidSettings : ISettings
    {
        private ISharedPreferences preferences;

        public AndroidSettings(string name)
        {
            preferences = Application.Context.GetSharedPreferences(name, FileCreationMode.Private);
        }

        public T GetValueOrDefault<T>(string key, T defaultValue = default(T))
        {
            // An absent key returns defaultValue before the type check, so an unsupported T throws
            // only once the key exists. A key stored under another type makes the
            // SharedPreferences getter throw.
            if (!preferences.Contains(key))
            {
                return defaultValue;
            }
            object value;
            // Nullable types map to TypeCode.Object, so GetValueOrDefault<bool?> on a present key
            // throws just as int does.
            switch (Type.GetTypeCode(typeof(T)))
            {
                case TypeCode.Boolean:
                    value = preferences.GetBoolean(key, false);
                    break;
                case TypeCode.DateTime:
                    value = DateTime.FromBinary(preferences.GetLong(key, 0));
                    break;
                case TypeCode.String:
                    value = preferences.GetString(key, null);
                    break;
                default:
                    throw new ArgumentException("Value of type " + typeof(T).Name + " is not supported.");
            }
            return (T)value;
        }

        public bool AddOrUpdateValue(string key, object value)
        {
            ISharedPreferencesEditor editor = preferences.Edit();
            Put(editor, key, value);
            return editor.Commit();
        }

        public bool Store(Dictionary<string, object> values)
        {
            ISharedPreferencesEditor editor = preferences.Edit();
            foreach (var pair in values)
            {
                // A null or unsupported value throws before Commit, so none of the earlier pairs
                // are saved.
                Put(editor, pair.Key, pair.Value);
            }
            return editor.Commit();
        }

        public void Clear()
        {
            preferences.Edit().Clear().Commit();
        }

        private static void Put(ISharedPreferencesEditor editor, string key, object value)
        {
            // A null value fails here at GetType.
            switch (Type.GetTypeCode(value.GetType()))
            {
                case TypeCode.Boolean:
                    editor.PutBoolean(key, (bool)value);
                    break;
                case TypeCode.DateTime:
                    editor.PutLong(key, ((DateTime)value).ToBinary());
                    break;
                case TypeCode.String:
                    editor.PutString(key, (string)value);
                    break;
                default:
                    throw new ArgumentException("Value of type " + value.GetType().Name + " is not supported.");
            }
        }
    }
}
