/*
 * Wraps file and directory calls behind interfaces, with IFileSystem exposing one IFile and one
 * IDirectory, so that callers can be given substitute implementations.
 */
namespace CyneZa.DAL.Interfaces.FileSystem;

public interface IFileSystem
{
    IFile File { get; }
    IDirectory Directory { get; }
}

public interface IFile
{
    bool Exists(string path);
    void WriteAllText(string path, string value);
    void Delete(string path);
}

public interface IDirectory
{
    bool Exists(string path);
    DirectoryInfo CreateDirectory(string path);
    void Delete(string path);
    string[] GetFiles(string path);
}
