// Stands in for the iOS IosWrapEntryStore (a file in the device-bound data directory): the entry that
// holds the wrapped master key is kept in SecureStorage.
using CyneZa.MasterKey;
using Microsoft.Maui.Storage;

namespace CyneZa.StandIns
{
    public sealed class SecureStorageWrapEntryStore : IWrapEntryStore
    {
        private const string Key = "master_key_entry";

        /// <summary>
        /// Blocks the calling thread until the asynchronous read finishes.
        /// </summary>
        public string Read()
        {
            return SecureStorage.GetAsync(Key).GetAwaiter().GetResult();
        }

        public void Write(string entry)
        {
            SecureStorage.SetAsync(Key, entry).GetAwaiter().GetResult();
        }

        public void Delete()
        {
            SecureStorage.Remove(Key);
        }
    }
}
