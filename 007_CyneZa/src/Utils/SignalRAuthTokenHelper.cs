/*
 * Saves, reads and deletes one JWT string per id in MAUI SecureStorage, keyed by
 * Defines.JWT_TOKEN_KEY, an underscore and the id.
 */
using Microsoft.Maui.Storage;

namespace CyneZa.Utils
{
    internal static class SignalRAuthTokenHelper
    {
        public static async Task AddTokenAsync(string id, string jwtToken)
        {
            string key = $"{Defines.JWT_TOKEN_KEY}_{id}";
            await SecureStorage.SetAsync(key, jwtToken);
        }

        public static async Task<string> GetTokenAsync(string id)
        {
            // The key format must match AddTokenAsync; SecureStorage returns null when no entry
            // exists.
            string key = $"{Defines.JWT_TOKEN_KEY}_{id}";
            string jwtToken = await SecureStorage.GetAsync(key);
            return jwtToken;
        }

        public static void RemoveToken(string id)
        {
            string key = $"{Defines.JWT_TOKEN_KEY}_{id}";
            SecureStorage.Remove(key);
        }
    }
}
