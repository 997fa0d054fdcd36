using CyneZa.DAL.Interfaces.FileSystem;

namespace CyneZa.DAL.Abstractions
{
    /// <summary>
    /// <see cref="IDirectory"/> over the device's file system (System.IO.Directory).
    /// </summary>
    public class Directory : IDirectory
    {
        public bool Exists(string path) => System.IO.Directory.Exists(path);

        public DirectoryInfo CreateDirectory(string path) => System.IO.Directory.CreateDirectory(path);

        public void Delete(string path) => System.IO.Directory.Delete(path);

        public string[] GetFiles(string path) => System.IO.Directory.GetFiles(path);
    }
}
