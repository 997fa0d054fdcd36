/*
 * Reads and writes one object of type T as a JSON file through System.Text.Json over a FileStream,
 * with each call opening and disposing its own stream.
 */
using CyneZa.DAL.Interfaces;
using System.Text.Json;

namespace CyneZa.DAL.Serializer
{
    public class Serializer<T> : ISerializer<T> where T : class
    {
        public T Deserialize(string path)
        {
            T data = default;

            // FileMode.Open throws if the file does not exist, so callers must check or catch
            // before loading.
            using (var fs = new FileStream(path, FileMode.Open))
            {
                data = (T)JsonSerializer.Deserialize(fs, typeof(T));
            }

            return data;
        }

        public void Serialize(string path, T data)
        {
            // FileMode.Create overwrites an existing file from the start and creates a missing
            // one.
            using (var fs = new FileStream(path, FileMode.Create))
            {
                JsonSerializer.Serialize(fs, data);
            }
        }
    }
}
