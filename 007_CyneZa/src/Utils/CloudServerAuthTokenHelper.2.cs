/*
 * Stores, reads and deletes one JWT per id in MAUI SecureStorage, under the key
 * Defines.JWT_TOKEN_KEY + "_" + id.
 */
using Valvavan.SDK.Communication;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Storage;
using System;
using System.Threading.Tasks;

namespace CyneZa.Utils
{
    internal static class CloudServerAuthTokenHelper
    {


        public static async Task AddTokenAsync(string id, string jwtToken)
        {

            // For id "42" the key is the JWT_TOKEN_KEY value followed by "_42", so each id gets
            // its own entry.
            var key = Defines.JWT_TOKEN_KEY + "_" + id;
            await Microsoft.Maui.Storage.SecureStorage.SetAsync(key, jwtToken);

        }

        public static async Task<string> GetTokenAsync(string id)
        {

            var key = Defines.JWT_TOKEN_KEY + "_" + id;
            // SecureStorage returns null when no value is stored under the key.
            var authorizationToken = await Microsoft.Maui.Storage.SecureStorage.GetAsync(key);
            return authorizationToken;

        }

        public static void RemoveToken(string id)
        {
            var key = Defines.JWT_TOKEN_KEY + "_" + id;
            Microsoft.Maui.Storage.SecureStorage.Remove(key);

        }




    }
}
