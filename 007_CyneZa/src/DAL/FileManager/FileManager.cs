/*
 * Stores each entity of type T as its own file in a per-type folder named after the type plus "s".
 * The folder sits under LocalApplicationData, or under Resources on iOS. There is no index:
 * finding an entity by Id deserializes files one by one through the injected serializer until an
 * Id matches. All file access goes through the injected IFileSystem, and every public operation
 * runs under one per-instance lock. The async methods run the synchronous ones on the thread pool.
 */
using CyneZa.DAL.Interfaces;
using CyneZa.DAL.Interfaces.FileSystem;
using IFileSystem = CyneZa.DAL.Interfaces.FileSystem.IFileSystem;
using CyneZa.DAL.Abstractions;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;

namespace CyneZa.DAL.FileManager
{
    public class FileManager<T> : IFileManager<T> where T : class, IEntity
    {
        private readonly ISerializer<T> _serializer;
        private readonly string _entityName;
        private readonly string _rootFolder;
        /// <summary>
        /// This lock is per instance, so it only orders calls made through the same FileManager.
        /// Two instances for the same T would not exclude each other.
        /// </summary>
        private readonly object _fileLocker = new object();
        private readonly IFileSystem _fileSystem;

        public FileManager(ISerializer<T> serializer, IFileSystem fileSystem)
        {
            _serializer = serializer;
            _fileSystem = fileSystem;
            // For T = Account this yields the folder "Accounts" and file names such as
            // "Account(1).json".
            _entityName = typeof(T).Name;

            if (Microsoft.Maui.Devices.DeviceInfo.Platform == Microsoft.Maui.Devices.DevicePlatform.iOS)
            {
                _rootFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Resources), _entityName + "s");
                return;
            }
            _rootFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), _entityName + "s");

            
        }

        /// <summary>
        /// Deserializes every file in the folder, whatever its name. One unreadable file makes the
        /// whole call fail instead of being skipped.
        /// </summary>
        public List<T> GetAll()
        {
            lock (_fileLocker)
            {
                List<T> results = new List<T>();

                string[] filePaths = GetAllFilesName();
                if (filePaths.Length > 0)
                {
                    for (int i = 0; i < filePaths.Length; i++)
                    {
                        var obj = GetFileAt(filePaths[i]);
                        results.Add(obj);
                    }
                }
                return results;
            }
        }

        /// <summary>
        /// Finds the file by a linear scan, then deserializes it once more to return it. A missing
        /// Id throws IOException rather than returning null.
        /// </summary>
        public T GetById(string id)
        {
            lock (_fileLocker)
            {
                string path = GetFileNameByItemId(id);
                if (!string.IsNullOrEmpty(path))
                {
                    return GetFileAt(path);
                }
                else
                {
                    throw new IOException("No item found with this Id");
                }
            }
        }

        /// <summary>
        /// Works as an upsert. A file whose entity has the same Id is overwritten in place;
        /// otherwise the lowest free index is used. For example, with Account(1).json and
        /// Account(3).json present, index 1 is taken and 2 is free, so Account(2).json is written.
        /// Gaps left by removals are reused.
        /// </summary>
        public void Save(T data)
        {
            lock (_fileLocker)
            {
                string existingFilePath = GetFileNameByItemId(data.Id);
                if (string.IsNullOrEmpty(existingFilePath))
                {
                    int i = 1;
                    while (true)
                    {
                        var FileName = Path.Combine(_rootFolder, _entityName + "(" + i + ")" + ".json");
                        if (!_fileSystem.File.Exists(FileName))
                        {
                            existingFilePath = FileName;
                            break;
                        }
                        i++;
                    }
                }
                // The folder is created only here, just before the first write, so on a fresh
                // install every read path sees an empty list.
                if (!_fileSystem.Directory.Exists(_rootFolder))
                {
                    _fileSystem.Directory.CreateDirectory(_rootFolder);
                }
                _serializer.Serialize(existingFilePath, data);
            }
        }

        /// <summary>
        /// Files are all attempted before deciding. The folder is deleted only if each file was
        /// removed; otherwise IOException is thrown after the loop. When the folder is empty or
        /// missing, nothing happens and an empty folder stays in place.
        /// </summary>
        public void RemoveAll()
        {
            lock (_fileLocker)
            {
                var filePaths = GetAllFilesName();
                if (filePaths.Length > 0)
                {
                    bool status = true;
                    for (int i = 0; i < filePaths.Length; i++)
                    {
                        bool fileStatus = RemoveData(filePaths[i]);
                        if (!fileStatus)
                        {
                            status = false;
                        }
                    }

                    if (status)
                    {
                        _fileSystem.Directory.Delete(_rootFolder);
                    }
                    else
                    {
                        throw new IOException("There were problems while deleting all files, some files may not have been deleted");
                    }
                }
            }
        }

        /// <summary>
        /// A missing Id and a failed removal both surface as IOException, with different messages.
        /// </summary>
        public void RemoveById(string id)
        {
            lock (_fileLocker)
            {
                string fileName = GetFileNameByItemId(id);
                bool status;
                if (!string.IsNullOrEmpty(fileName))
                {
                    status = RemoveData(fileName);
                }
                else
                {
                    throw new IOException("No item found with this Id");
                }
                if (!status)
                {
                    throw new IOException("Failed to remove item with Id: " + id);
                }
            }
        }

        // Async operations for asynchronous repositories

        public Task<List<T>> GetAllAsync()
        {
            // Each async call holds a thread-pool thread for the whole locked operation. The lock
            // is still the same Monitor, so sync and async calls exclude each other.
            return Task.Run(() => GetAll());
        }

        public Task<T> GetByIdAsync(string id)
        {
            return Task.Run(() =>
            {
                return GetById(id);
            });
        }

        public Task SaveAsync(T data)
        {
            return Task.Run(() =>
            {
                Save(data);
            });
        }

        public Task RemoveAllAsync()
        {
            return Task.Run(() => RemoveAll());
        }

        public Task RemoveByIdAsync(string id)
        {
            return Task.Run(() =>
            {
                RemoveById(id);
            });
        }


        // Private funcitons

        private string[] GetAllFilesName()
        {
            if (_fileSystem.Directory.Exists(_rootFolder))
            {
                return _fileSystem.Directory.GetFiles(_rootFolder);
            }
            return new string[] { };
        }

        /// <summary>
        /// The existence check covers a file deleted between listing and reading, which otherwise
        /// would fail inside the serializer.
        /// </summary>
        private T GetFileAt(string path)
        {
            if(_fileSystem.File.Exists(path))
            {
                T result = _serializer.Deserialize(path);
                return result;
            }
            else
            {
                throw new IOException("Not found file");
            }
        }

        /// <summary>
        /// The file is blanked before deletion so its serialized content is not left on disk under
        /// that name. It returns false only when the file is already gone.
        /// </summary>
        private bool RemoveData(string path)
        {
            if ((_fileSystem.File.Exists(path)))
            {
                _fileSystem.File.WriteAllText(path, "");
                _fileSystem.File.Delete(path);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns the first file in GetFiles order whose entity Id matches, with string.Empty
        /// meaning none. Each Save, GetById and RemoveById therefore costs one deserialization per
        /// stored file.
        /// </summary>
        private string GetFileNameByItemId(string itemId)
        {
            string[] paths = GetAllFilesName();
            if (paths.Length > 0)
            {
                for(int i = 0; i < paths.Length; i++)
                {
                    var result = GetFileAt(paths[i]);
                    // With a null itemId, this also matches a file whose entity has a null Id or
                    // that deserializes to null.
                    if(result?.Id == itemId)
                    {
                        return paths[i];
                    }
                }           
            }
            return string.Empty;
        }
    }
}
