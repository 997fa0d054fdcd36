using Microsoft.Maui.Storage;

namespace CyneZa.Core.Utils
{
    /// <summary>
    /// net10.0 counterpart of SharedPreferences.iOS.cs: the same shared settings, kept in MAUI
    /// Preferences under the app group's name instead of the app group's NSUserDefaults suite.
    /// </summary>
    public class SharedPreferences
    {
        private const string APP_GROUP_ID = "group.com.valvavan.authenticator";

        public static void Set(string key, string value)
        {
            Preferences.Set(key, value, APP_GROUP_ID);
        }

        public static string? Get(string key)
        {
            return Preferences.Get(key, (string?)null, APP_GROUP_ID);
        }

        public static void Remove(string key)
        {
            Preferences.Remove(key, APP_GROUP_ID);
        }

        public static void RemoveAll()
        {
            Preferences.Clear(APP_GROUP_ID);
        }

        public static bool ContainsKey(string key)
        {
            return Preferences.ContainsKey(key, APP_GROUP_ID);
        }
    }
}
