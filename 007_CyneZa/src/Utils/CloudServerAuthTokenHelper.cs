/*
 * Saves, reads and removes JWT tokens in MAUI SecureStorage under Defines.JWT_TOKEN_KEY, an
 * underscore and the id, a key all three methods build the same way.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.Maui.Storage;

namespace CyneZa.Utils
{
    internal static class CloudServerAuthTokenHelper
    {
        // id = CredentialId or AccountId
        public static async Task AddTokenAsync(string id, string jwtToken)
        {
            string key = Defines.JWT_TOKEN_KEY + "_" + id;
            await SecureStorage.SetAsync(key, jwtToken);
        }

        // id = CredentialId or AccountId
        public static async Task<string> GetTokenAsync(string id)
        {
            string key = Defines.JWT_TOKEN_KEY + "_" + id;
            // A missing entry comes back as null despite the non-nullable return type.
            string token = await SecureStorage.GetAsync(key);
            return token;
        }

        // id = CredentialId or AccountId
        public static void RemoveToken(string id)
        {
            string key = Defines.JWT_TOKEN_KEY + "_" + id;
            SecureStorage.Remove(key);
        }
    }
}
