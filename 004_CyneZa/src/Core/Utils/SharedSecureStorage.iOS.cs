/*
 * Keeps string secrets as generic-password keychain items in a shared access group, keyed by
 * account name under one fixed service, so other apps in that group can read them. Values are
 * stored as NSData built from the string and converted back with ToString. A failed read of any
 * kind, including a missing item, yields null rather than an error.
 */
using Foundation;
using CyneZa.Core.Platforms.iOS;
using Microsoft.Maui.Storage;
using Security;
using System.Threading.Tasks;

namespace CyneZa.Core.Utils
{
    public class SharedSecureStorage
    {
        private const string KEYCHAIN_GROUP = "TEAM_ID.com.valvavan.authenticator";
        private const string SERVICE_NAME = "com.valvavan.authenticator";

        public static Task SetAsync(string key, string value)
        {
            var record = new SecRecord(SecKind.GenericPassword)
            {
                Account = key,
                Service = SERVICE_NAME,
                ValueData = NSData.FromString(value),
                AccessGroup = KEYCHAIN_GROUP,
            };

            // Any existing item for the key is deleted first because Add fails on a duplicate
            // item, which makes SetAsync an overwrite.
            SecKeyChain.Remove(record);
            var status = SecKeyChain.Add(record);
            if (status != SecStatusCode.Success)
                return Task.FromException(new System.InvalidOperationException($"Keychain add failed: {status}"));

            return Task.CompletedTask;
        }

        public static Task<string?> GetAsync(string key)
        {
            var record = SecKeyChain.QueryAsRecord(new SecRecord(SecKind.GenericPassword)
            {
                Account = key,
                Service = SERVICE_NAME,
                AccessGroup = KEYCHAIN_GROUP
            }, out SecStatusCode code);

            if (code != SecStatusCode.Success)
                return Task.FromResult<string?>(null);

            return Task.FromResult(record?.ValueData?.ToString());
        }

        public static void Remove(string key)
        {
            SecKeyChain.Remove(new SecRecord(SecKind.GenericPassword)
            {
                Service = SERVICE_NAME,
                Account = key,
                AccessGroup = KEYCHAIN_GROUP,
            });
        }

        public static void RemoveAll()
        {
            // Matches on the access group alone, so items from any service or account in that
            // group are deleted.
            SecKeyChain.Remove(new SecRecord(SecKind.GenericPassword) { AccessGroup = KEYCHAIN_GROUP });
        }
    }
}
