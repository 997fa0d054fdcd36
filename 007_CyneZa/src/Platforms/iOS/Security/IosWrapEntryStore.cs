#if IOS
using CyneZa.MasterKey;
using CyneZa.Platforms.iOS.Storage;

namespace CyneZa.Platforms.iOS.Security
{
    /// <summary>
    /// The configuration entry lives in a small file, written through a temporary file and renamed into place.
    /// </summary>
    public sealed class IosWrapEntryStore : IWrapEntryStore
    {
        private const string FileName = "master_key_entry";

        private static string FilePath => Path.Combine(IosDataDirectory.Path, FileName);

        public string? Read()
        {
            try
            {
                return File.ReadAllText(FilePath);
            }
            catch (Exception ex) when (ex is FileNotFoundException or DirectoryNotFoundException)
            {
                return null;
            }
        }

        public void Write(string entry)
        {
            IosDataDirectory.Prepare();

            var temporaryPath = FilePath + ".tmp";

            using (var stream = new FileStream(temporaryPath, FileMode.Create, FileAccess.Write, FileShare.None))
            using (var writer = new StreamWriter(stream))
            {
                writer.Write(entry);
                writer.Flush();
                // The bytes are durable on the device before the rename publishes them.
                stream.Flush(true);
            }

            File.Move(temporaryPath, FilePath, overwrite: true);
        }

        public void Delete()
        {
            try
            {
                File.Delete(FilePath);
            }
            catch (DirectoryNotFoundException)
            {
                // Nothing there to delete.
            }
        }
    }
}
#endif
