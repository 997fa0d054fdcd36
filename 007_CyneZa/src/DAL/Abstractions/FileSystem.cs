/*
 * Groups one File and one Directory implementation behind the IFileSystem interface that
 * FileManager<T> takes as its file access. Both are created once, in the constructor.
 */
using CyneZa.DAL.Interfaces.FileSystem;
using IFileSystem = CyneZa.DAL.Interfaces.FileSystem.IFileSystem;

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
