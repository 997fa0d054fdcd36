/*
 * Saves single values under caller-chosen names as "<name>.dat" files in a "Data" folder. The
 * folder sits under LocalApplicationData, or under Resources on iOS. A value is JSON-serialized to
 * UTF-8 bytes and then written encrypted by CryptoHelper; Read decrypts and deserializes in the
 * reverse order. Unlike FileManager<T>, it looks up no Ids, needs no IEntity, and uses System.IO
 * directly under a per-instance lock.
 */
using CyneZa.DAL.Interfaces;
using CyneZa.Security;
using System;
using System.IO;
using System.Text.Json;

namespace CyneZa.DAL.FileManager
{
    public class SecureFileManager<T> : ISecureFileManager<T> where T : class
    {

        private readonly string _rootFolder;
        private readonly object _fileLocker = new object();

        public SecureFileManager()
        {
            if (Microsoft.Maui.Devices.DeviceInfo.Platform == Microsoft.Maui.Devices.DevicePlatform.iOS)
            {
                _rootFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Resources), "Data");
                return;
            }
            _rootFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Data");
        }

        public T Read(string fileName)
        {
            lock (_fileLocker)
            {
                // The name is given without extension: "Settings" maps to Data/Settings.dat. A
                // name containing path separators would reach into subfolders.
                var filePath = Path.Combine(_rootFolder, fileName) + ".dat";
                if (File.Exists(filePath))
                {
                    var data = CryptoHelper.DecryptFromFile(filePath);
                    return JsonSerializer.Deserialize<T>(data);
                }
                else
                {
                    // A missing file throws rather than returning default; Contains lets callers
                    // check first.
                    throw new IOException("No file found with such name " + fileName);
                }
            }
        }

        /// <summary>
        /// An existing file with the same name is overwritten without warning.
        /// </summary>
        public void Save(string fileName, T value)
        {
            lock (_fileLocker)
            {
                var filePath = Path.Combine(_rootFolder, fileName) + ".dat";
                if (!Directory.Exists(_rootFolder))
                {
                    Directory.CreateDirectory(_rootFolder);
                }

                var json = JsonSerializer.SerializeToUtf8Bytes(value);
                CryptoHelper.EncryptToFile(json, filePath);
            }
        }

        /// <summary>
        /// Removing a name that does not exist is a silent no-op.
        /// </summary>
        public void Remove(string fileName)
        {
            lock (_fileLocker)
            {
                string path = Path.Combine(_rootFolder, fileName) + ".dat";
                if (File.Exists(path))
                {
                    RemoveData(path);
                }               
            }
        }

        /// <summary>
        /// Every file in the folder goes, whatever its name, including files saved by
        /// SecureFileManagers for other types, since they all share the "Data" folder. The folder
        /// itself is deleted only when it held files.
        /// </summary>
        public void RemoveAll()
        {
            lock (_fileLocker)
            {
                if (Directory.Exists(_rootFolder))
                {
                    var files = Directory.GetFiles(_rootFolder);
                    if (files.Length > 0)
                    {
                        for (int i = 0; i < files.Length; i++)
                        {
                            RemoveData(files[i]);
                        }

                        Directory.Delete(_rootFolder);
                    }
                }
            }
        }

        public bool Contains(string fileName)
        {
            lock (_fileLocker)
            {
                string path = Path.Combine(_rootFolder, fileName) + ".dat";
                return File.Exists(path);
            }
        }

        /// <summary>
        /// The file is overwritten with zeros of the same length before deletion, so the encrypted
        /// bytes are not left intact under that name.
        /// </summary>
        private void RemoveData(string path)
        {
            var buffer = File.ReadAllBytes(path);
            var zeroBuffer = new byte[buffer.Length];
            File.WriteAllBytes(path, zeroBuffer);

            File.Delete(path);
        }
    }
}
