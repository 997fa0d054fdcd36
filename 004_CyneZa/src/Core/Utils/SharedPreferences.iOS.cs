/*
 * Stores string settings in an app-group NSUserDefaults suite, so other apps or extensions in that
 * group can see them, not only this app. Each method opens the suite afresh. Writes and removals
 * call Synchronize to flush the change at once.
 */
using Foundation;
using System.Linq;

namespace CyneZa.Core.Utils
{
    public class SharedPreferences
    {
        private const string APP_GROUP_ID = "group.com.valvavan.authenticator";

        public static void Set(string key, string value)
        {
            var sharedDefaults = new NSUserDefaults(APP_GROUP_ID, NSUserDefaultsType.SuiteName);
            sharedDefaults.SetString(value, key);
            sharedDefaults.Synchronize();
        }

        public static string? Get(string key)
        {
            var sharedDefaults = new NSUserDefaults(APP_GROUP_ID, NSUserDefaultsType.SuiteName);
            return sharedDefaults.StringForKey(key);
        }

        public static void Remove(string key)
        {
            var sharedDefaults = new NSUserDefaults(APP_GROUP_ID, NSUserDefaultsType.SuiteName);
            sharedDefaults.RemoveObject(key);
            sharedDefaults.Synchronize();
        }

        public static void RemoveAll()
        {
            var sharedDefaults = new NSUserDefaults(APP_GROUP_ID, NSUserDefaultsType.SuiteName);

            var nSDictionary = sharedDefaults.ToDictionary();
            var nSSet = nSDictionary.Keys;

            // Every key found in the suite's dictionary form is removed one at a time, followed by
            // a single Synchronize.
            foreach (NSObject nSString in nSSet)
            {
                sharedDefaults.RemoveObject(nSString.ToString());
            }

            sharedDefaults.Synchronize();
        }

        public static bool ContainsKey(string key)
        {
            var sharedDefaults = new NSUserDefaults(APP_GROUP_ID, NSUserDefaultsType.SuiteName);
            // Unlike Get, this checks for any stored object, whatever its type.
            return sharedDefaults.ValueForKey(new NSString(key)) != null;
        }
    }
}
