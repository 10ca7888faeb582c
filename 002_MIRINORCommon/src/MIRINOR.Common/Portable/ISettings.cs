using System.Collections.Generic;

namespace MIRINOR.Common.Portable
{
    public interface ISettings
    {
        /// <summary>
        /// Gets the value or default.
        /// </summary>
        /// <returns>The value or default.</returns>
        /// <param name="key">Key.</param>
        /// <param name="defaultValue">Default value.</param>
        /// <typeparam name="T">The 1st type parameter.</typeparam>
        T GetValueOrDefault<T>(string key, T defaultValue = default(T));
        /// <summary>
        /// Adds or updates the value.
        /// </summary>
        /// <returns><c>true</c>, if or update value was added, <c>false</c> otherwise.</returns>
        /// <param name="key">Key.</param>
        /// <param name="value">Value.</param>
        bool AddOrUpdateValue(string key, object value);
        /// <summary>
        /// Store the specified values.
        /// </summary>
        /// <returns>The store.</returns>
        /// <param name="values">Values.</param>
        bool Store(Dictionary<string, object> values);

        void Clear();
    }
}
