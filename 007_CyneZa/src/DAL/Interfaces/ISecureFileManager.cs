namespace CyneZa.DAL.Interfaces;
/// <summary>
/// An entity that is responsible for working with encrypted data in the file system.
/// </summary>
public interface ISecureFileManager<T>
        where T : class
{
    /// <summary>
    /// Reads the value from the file using encryption.
    /// </summary>
    T Read(string fileName);
    /// <summary>
    /// Encrypts and writes data to a file. If the file does not exist, it is created.
    /// </summary>
    void Save(string fileName, T value);
    /// <summary>
    /// Deletes the file with the specified name.
    /// </summary>
    void Remove(string fileName);
    /// <summary>
    /// Deletes all files in the current directory.
    /// </summary>
    void RemoveAll();
    /// <summary>
    /// Checks if a file with the specified name exists.
    /// </summary>
    bool Contains(string fileName);
}
