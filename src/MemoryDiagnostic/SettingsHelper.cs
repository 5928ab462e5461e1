using System;
using System.Collections.Generic;
using System.IO.IsolatedStorage;

namespace MemoryDiagnostic
{
    /// <summary>
    /// Provides functions for common tasks with a local settings storage.
    /// </summary>
    public static class SettingsHelper
    {
        #region Private Fields

        /// <summary>
        /// The application settings in isolated storage.
        /// </summary>
        private static IsolatedStorageSettings isolatedSettings = IsolatedStorageSettings.ApplicationSettings;

        #endregion Private Fields

        #region Public Methods

        /// <summary>
        /// Determines whether a key-value pair exists in IsolatedStorage.
        /// </summary>
        /// <param name="keyName">The key name.</param>
        /// <returns>
        ///   <c>true</c> if the key-value pair is exist; otherwise, <c>false</c>.
        /// </returns>
        public static bool IsExistKey(string keyName)
        {
            return isolatedSettings.Contains(keyName);
        }

        /// <summary>
        /// Removes the specified key name.
        /// </summary>
        /// <param name="keyName">The key name.</param>
        /// <returns>
        ///   <c>true</c> if successfully removed the specified key-value pair; otherwise, <c>false</c>.
        /// </returns>
        public static bool RemoveKey(string keyName)
        {
            // Returns false when the key is absent. The removal is not saved here.
            return isolatedSettings.Remove(keyName);
        }

        /// <summary>
        /// Obtains the value for the specified key name.
        /// </summary>
        /// <typeparam name="T">The type of the setting.</typeparam>
        /// <param name="keyName">The key name of the setting.</param>
        /// <param name="defaultValue">The default value.</param>
        /// <returns>Specified value or the default value if there is no setting value.</returns>
        public static T Get<T>(string keyName, T defaultValue)
        {
            try
            {
                if (isolatedSettings.Contains(keyName))
                {
                    // The cast throws if the stored value is not a T, which the catch below
                    // handles.
                    return (T)isolatedSettings[keyName];
                }
            }
            catch
            {
                // A value that cannot be read as T is dropped, so later calls get the default.
                // This removal is not saved here.
                isolatedSettings.Remove(keyName);
            }
           
            return defaultValue;
        }
        
        /// <summary>
        /// Save the key/value pair of setting.
        /// </summary>
        /// <param name="keyName">The key name of the setting.</param>
        /// <param name="value">The value of the setting.</param>
        public static void Set(string keyName, object value)
        {
            // Add would throw on an existing key, so an existing key is assigned instead.
            if (isolatedSettings.Contains(keyName))
            {
                // The write and the Save are skipped only when the very same object is already
                // stored.
                if (isolatedSettings[keyName] != value)
                {
                    isolatedSettings[keyName] = value;
                    // Save writes to isolated storage straight away, on every change.
                    isolatedSettings.Save();
                }
            }
            else
            {
                isolatedSettings.Add(keyName, value);
                isolatedSettings.Save();
            }
        }

        #endregion Public Methods
    }
}
