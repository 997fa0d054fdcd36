using Microsoft.Maui.Storage;
using System.Threading.Tasks;

namespace CyneZa.Core.Utils
{
    /// <summary>
    /// net10.0 counterpart of SharedSecureStorage.iOS.cs: the same secrets, kept in MAUI
    /// SecureStorage instead of the shared keychain group.
    /// </summary>
    public class SharedSecureStorage
    {
        public static Task SetAsync(string key, string value)
        {
            return SecureStorage.SetAsync(key, value);
        }

        public static Task<string?> GetAsync(string key)
        {
            return SecureStorage.GetAsync(key);
        }

        public static void Remove(string key)
        {
            SecureStorage.Remove(key);
        }

        public static void RemoveAll()
        {
            SecureStorage.RemoveAll();
        }
    }
}
