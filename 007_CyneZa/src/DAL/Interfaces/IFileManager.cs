namespace CyneZa.DAL.Interfaces;

/// <summary>
/// Provides methods to manage entity data in a file system.
/// </summary>
/// <typeparam name="T">The type of the entity, which must implement IEntity and be a class.</typeparam>
public interface IFileManager<T> where T : class, IEntity
{
    /// <summary>
    /// Retrieves all entities from the file system.
    /// </summary>
    List<T> GetAll();
    /// <summary>
    /// Gets an entity by its identifier.
    /// </summary>
    T GetById(string id);
    /// <summary>
    /// Saves the specified entity to the file system.
    /// </summary>
    void Save(T data);
    /// <summary>
    /// Removes all settings and deletes the storage folder if it becomes empty.
    /// </summary>
    void RemoveAll();
    /// <summary>
    /// Removes an entity by its identifier.
    /// </summary>
    void RemoveById(string id);

    /// <summary>
    /// Asynchronously retrieves all entities from the file system.
    /// </summary>
    Task<List<T>> GetAllAsync();

    /// <summary>
    /// Asynchronously retrieves an entity by its identifier.
    /// </summary>
    Task<T> GetByIdAsync(string id);

    /// <summary>
    /// Asynchronously saves the specified entity to the file system.
    /// </summary>
    Task SaveAsync(T data);

    /// <summary>
    /// Asynchronously removes all settings and deletes the storage folder if empty.
    /// </summary>
    Task RemoveAllAsync();

    /// <summary>
    /// Asynchronously removes an entity by its identifier.
    /// </summary>
    Task RemoveByIdAsync(string id);
}
