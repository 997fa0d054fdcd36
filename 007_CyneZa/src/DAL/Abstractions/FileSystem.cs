using CyneZa.DAL.Interfaces.FileSystem;

namespace CyneZa.DAL.Abstractions
{
    public class FileSystem : IFileSystem
    {
        public IFile File { get; }

        public IDirectory Directory { get; }

        public FileSystem()
        {
            File = new File();
            Directory = new Directory();
        }
    }
}
