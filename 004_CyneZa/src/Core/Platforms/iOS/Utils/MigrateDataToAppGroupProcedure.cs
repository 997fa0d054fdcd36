/*
 * Moves stored values out of the app's own Preferences and SecureStorage into the stores shared
 * through the app group, one known key at a time. Each key is copied and then deleted from the old
 * store. Empty or missing values are skipped, so a second run only moves what is still left.
 */
using CyneZa.Core.Utils;
using Microsoft.Maui.Storage;
using System.Threading.Tasks;

namespace CyneZa.Core.Platforms.iOS.Utils
{
    public static class MigrateDataToAppGroupProcedure
    {
        public static async Task Run()
        {
            MigratePreference(Defines.FIRST_PAGE_TYPE_KEY);
            await MigrateSecureStorageAsync(Defines.TEST_DATA_KEY);
            await MigrateSecureStorageAsync(Defines.LOGIN_PIN_KEY);
            await MigrateSecureStorageAsync(Defines.TIMESTAMP_OF_LAST_INCORRECT_PIN_ENTRY_KEY);
            await MigrateSecureStorageAsync(Defines.COUNTER_FOR_INCORRECT_PIN_ENTRIES_KEY);
            await MigrateSecureStorageAsync(Defines.ENCRYPTED_PASSWORD_KEY);
        }

        private static void MigratePreference(string key)
        {
            string? value = Preferences.Get(key, null);

            if (string.IsNullOrEmpty(value))
                return;

            SharedPreferences.Set(key, value);
            Preferences.Remove(key);
        }

        private static async Task MigrateSecureStorageAsync(string key)
        {
            string? value = await SecureStorage.GetAsync(key);

            if (string.IsNullOrEmpty(value))
                return;

            // The old entry is removed only after the shared write completes; if SetAsync faults,
            // the await throws and the original stays in place.
            await SharedSecureStorage.SetAsync(key, value);
            SecureStorage.Remove(key);
        }
    }
}
