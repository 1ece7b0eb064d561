/*
 * Reads and writes app settings in the Xamarin.Forms Application.Current.Properties dictionary;
 * changes are written to storage by SavePropertiesAsync, which Commit starts and the commit flags
 * trigger.
 */
using System;

using Xamarin.Forms;

namespace Cyrotor.Services {
    public static class Settings {

        public static T GetValueOrDefault<T>(string key, T defaultValue = default) {

            // A missing key is stored with the default, so later reads return that value; a stored
            // value of another type makes the cast throw InvalidCastException.
            if (Application.Current.Properties.ContainsKey(key))
                defaultValue = (T)Application.Current.Properties[key];
            else
                Application.Current.Properties[key] = defaultValue;

            return defaultValue;
        }

        public static DateTime GetDateValue(string key) {
            if (Application.Current.Properties.ContainsKey(key))
                return (DateTime)Application.Current.Properties[key];
            else
                return DateTime.MinValue;
        }

        public static bool AddOrUpdateValue<T>(string key, T value, bool commit = false) {
            Application.Current.Properties[key] = value;
            if (commit)
                Commit();
            return true;
        }

        public static void Remove(string key, bool commit = false) {
            Application.Current.Properties.Remove(key);
            if (commit) {
                Commit();
            }
        }

        public static void Commit() {
            // The save task is not awaited, so Commit returns before the properties are written.
            Application.Current.SavePropertiesAsync();
        }
    }
}
