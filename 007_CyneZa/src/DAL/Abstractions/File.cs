using CyneZa.DAL.Interfaces.FileSystem;

namespace CyneZa.DAL.Abstractions
{
    /// <summary>
    /// <see cref="IFile"/> over the device's file system (System.IO.File).
    /// </summary>
    public class File : IFile
    {
        public bool Exists(string path) => System.IO.File.Exists(path);

        public void WriteAllText(string path, string value) => System.IO.File.WriteAllText(path, value);

        public void Delete(string path) => System.IO.File.Delete(path);
    }
}
