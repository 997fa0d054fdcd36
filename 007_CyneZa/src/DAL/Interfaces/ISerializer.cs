/*
 * Generic contract to write a class instance to a path and read it back.
 */
namespace CyneZa.DAL.Interfaces
{
    public interface ISerializer<T>
        where T : class
    {
        void Serialize(string path, T data);
        T Deserialize(string path);
    }
}
