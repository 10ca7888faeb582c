/*
 * Static wrapper over a platform ISettings store set by init; only GetValueOrDefault allows a
 * missing store and then returns the default, while the other methods call the store directly.
 */
using System;
using System.Collections.Generic;
namespace MIRINOR.Common.Portable
{
    public class PreferenceHelper
    {
        private static ISettings settings;

        public static void init(ISettings platSettings)
        {
            settings = platSettings;
        }

        public static T GetValueOrDefault<T>(string key, T defaultValue = default(T))
        {
            if (settings == null)
            {
                return defaultValue;
            }
            return settings.GetValueOrDefault<T>(key, defaultValue);
        }

        public static bool AddOrUpdateValue(string key, object value)
        {
            return settings.AddOrUpdateValue(key, value);
        }

        /// <summary>
        /// Appends to a delimited string: with 'a' stored, Append(key, 'b') stores 'a|b', and with
        /// nothing or an empty string stored it stores just 'b'; duplicate values are not filtered
        /// out.
        /// </summary>
        public static bool Append(string key, string value, string delim="|")
        {
            string existing = settings.GetValueOrDefault<string>(key, "");
            if (existing == "")
            {
                existing = value;
            }
            else
            {
                existing = existing + delim + value;
            }
            return settings.AddOrUpdateValue(key, existing);
        }

        public static bool Store(Dictionary<string, Object> values)
        {
            return settings.Store(values);
        }

        public static void Clear()
        {
            settings.Clear();
        }
    }
}
