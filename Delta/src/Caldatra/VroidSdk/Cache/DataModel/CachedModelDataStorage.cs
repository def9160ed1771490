/*
 * Keeps an in-memory map from cache key to CachedModelData, and loads and saves it as binary XML
 * in one file through DataContractSerializer. Load builds an instance whose constructor reads the
 * file once. After that, callers change entries with SetValue and RemoveKey. Changes reach disk
 * only through Save, or through CleanOldCache, which ends with a save. Every read and write of the
 * map happens under a lock on the map itself, while file deletion and serialization run on
 * snapshots outside that lock. On disk, the map is wrapped in MultiplayStorageData as a list of
 * key/value entities.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml;
using Caldatra.VroidSdk.IO;

namespace Caldatra.VroidSdk.Cache.DataModel
{
    public sealed class CachedModelDataStorage : ICacheStorage<CachedModelData>
    {
        /// <summary>
        /// This is both the shared state and the lock object. It is assigned once in the
        /// constructor's finally block, so it is never null after construction.
        /// </summary>
        private readonly Dictionary<string, CachedModelData> _cachedData;
        /// <summary>
        /// Number of entries CleanOldCache keeps after removing expired ones. Load defaults it to
        /// 10.
        /// </summary>
        private readonly uint _maxCacheCount;
        private readonly string _storeFilePath;

        /// <summary>
        /// Any failure while reading, such as an empty file or unreadable content, is logged
        /// instead of thrown. The cache then starts empty, so a broken store file is treated like
        /// having no cache.
        /// </summary>
        private CachedModelDataStorage(string storeFilePath, uint maxCacheCount)
        {
            _storeFilePath = storeFilePath;
            _maxCacheCount = maxCacheCount;
            Dictionary<string, CachedModelData> cachedData = null;
            try
            {
                if (File.Exists(storeFilePath))
                {
                    using (var stream = new FileStream(storeFilePath, FileMode.Open))
                    {
                        // A zero-length file is rejected here so it takes the same
                        // log-and-start-empty path as other bad data.
                        if (stream.Length <= 0)
                        {
                            throw new Exception("Invalid CachedModelDataStorage file");
                        }

                        // Quotas are set to Max so that large stores are not cut off by the
                        // reader's default size limits.
                        using (var binaryReader = XmlDictionaryReader.CreateBinaryReader(stream, XmlDictionaryReaderQuotas.Max))
                        {
                            var serializer = new DataContractSerializer(typeof(MultiplayStorageData));
                            // If the root object is not a MultiplayStorageData, cachedData stays
                            // null and the finally block supplies an empty map.
                            if (serializer.ReadObject(binaryReader) is MultiplayStorageData d2)
                            {
                                cachedData = d2.ConvertToDictionary();
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Logger.SdkLogger.LogException(e);
            }
            finally
            {
                if (cachedData == null)
                {
                    cachedData = new Dictionary<string, CachedModelData>();
                }

                _cachedData = cachedData;
            }
        }

        public static CachedModelDataStorage Load(string storeFilePath, uint maxCacheCount = 10)
        {
            return new CachedModelDataStorage(storeFilePath, maxCacheCount);
        }

        /// <summary>
        /// Works in two passes. The first drops every expired entry. The second trims the rest to
        /// _maxCacheCount, removing the least recently accessed first. Each removed entry's file is
        /// deleted through fileDelete before its key is removed, and the map is saved at the end.
        /// </summary>
        public void CleanOldCache(IFileDelete fileDelete)
        {
            CleanExpiredCachedFile(fileDelete);

            List<KeyValuePair<string, CachedModelData>> keyValues;
            lock (_cachedData)
            {
                // Int minus uint is computed as long. With 12 entries and a limit of 10, it takes
                // the 2 entries with the oldest LastAccessTime. With 3 entries the count becomes
                // -7, and Take then returns nothing.
                keyValues =
                    _cachedData.OrderBy(kvp => kvp.Value.LastAccessTime)
                        .Take((int)(_cachedData.Keys.Count - _maxCacheCount)).ToList();
            }

            // The snapshot is taken under the lock, but files are deleted outside it so disk work
            // does not block other callers. Each RemoveKey reacquires the lock.
            foreach (var keyValue in keyValues)
            {
                fileDelete.Delete(keyValue.Value.FileName);
                RemoveKey(keyValue.Key);
            }

            Save();
        }

        /// <summary>
        /// Returns null when the key is absent, so callers test for null rather than catching an
        /// exception.
        /// </summary>
        public CachedModelData GetObject(string key)
        {
            lock (_cachedData)
            {
                if (_cachedData.TryGetValue(key, out var modelData))
                {
                    return modelData;
                }
            }

            return null;
        }

        public bool HasValue(string key)
        {
            lock (_cachedData)
            {
                return _cachedData.ContainsKey(key);
            }
        }

        public bool RemoveKey(string key)
        {
            lock (_cachedData)
            {
                return _cachedData.Remove(key);
            }
        }

        /// <summary>
        /// Copies the map under the lock and serializes the copy, so file writing never holds the
        /// lock. Errors are logged rather than thrown, and the in-memory map is left as it was.
        /// </summary>
        public void Save()
        {
            try
            {
                // The parent directory is created only when the file does not exist yet, since
                // FileStream does not create directories.
                if (!File.Exists(_storeFilePath))
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(_storeFilePath));
                }

                Dictionary<string, CachedModelData> dictionary;
                lock (_cachedData)
                {
                    dictionary = _cachedData.ToDictionary(entry => entry.Key, entry => entry.Value);
                }

                var data = new MultiplayStorageData();

                foreach (var keyValue in dictionary)
                {
                    data.CachedData.Add(new CachedModelDataEntity() { Key = keyValue.Key, Value = keyValue.Value });
                }

                // FileMode.Create truncates any existing file, so the whole map is rewritten on
                // every save.
                using (var stream = new FileStream(_storeFilePath, FileMode.Create))
                {
                    var binaryWriter = XmlDictionaryWriter.CreateBinaryWriter(stream);
                    var serializer = new DataContractSerializer(typeof(MultiplayStorageData));
                    serializer.WriteObject(binaryWriter, data);
                    // Pushes the writer's buffered output into the stream before the using block
                    // closes it.
                    binaryWriter.Flush();
                }
            }
            catch (Exception e)
            {
                Logger.SdkLogger.LogException(e);
            }
        }

        /// <summary>
        /// Adds or overwrites an entry without saving, so the change is not on disk until Save
        /// runs.
        /// </summary>
        public void SetValue(string key, CachedModelData value)
        {
            lock (_cachedData)
            {
                _cachedData[key] = value;
            }
        }

        /// <summary>
        /// Removes the store file and empties the map; the model files named by the entries are not
        /// deleted here. A missing directory is ignored, other errors are logged, and the map is
        /// cleared in every case.
        /// </summary>
        public void Delete()
        {
            try
            {
                File.Delete(_storeFilePath);
            }
            catch (DirectoryNotFoundException)
            {
                // Nothing todo.
            }
            catch (Exception e)
            {
                Logger.SdkLogger.LogException(e);
            }

            lock (_cachedData)
            {
                _cachedData.Clear();
            }
        }

        /// <summary>
        /// Collects expired entries under the lock, then deletes their files and keys outside it.
        /// It does not save; CleanOldCache does that afterwards.
        /// </summary>
        private void CleanExpiredCachedFile(IFileDelete fileDelete)
        {
            List<KeyValuePair<string, CachedModelData>> keyValues;
            lock (_cachedData)
            {
                keyValues = _cachedData.Where(x => x.Value.IsExpired()).ToList();
            }

            foreach (var keyValue in keyValues)
            {
                fileDelete.Delete(keyValue.Value.FileName);
                RemoveKey(keyValue.Key);
            }
        }

        /// <summary>
        /// One key/value pair in the serialized form. Key defaults to an empty string.
        /// </summary>
        [DataContract]
        public sealed class CachedModelDataEntity
        {
            [DataMember(Name = "key")]
            public string Key = "";

            [DataMember(Name = "value")]
            public CachedModelData Value;
        }

        /// <summary>
        /// Root object of the store file. SchemaVersion is written as 1 with each save.
        /// </summary>
        [DataContract]
        public sealed class MultiplayStorageData
        {
            [DataMember(Name = "schemaVersion")]
            public int SchemaVersion = 1;

            [DataMember(Name = "cachedData")]
            public List<CachedModelDataEntity> CachedData = new List<CachedModelDataEntity>();

            /// <summary>
            /// Rebuilds the map from the list. If a key appears twice, the later entry wins because
            /// the indexer overwrites.
            /// </summary>
            public Dictionary<string, CachedModelData> ConvertToDictionary()
            {
                var result = new Dictionary<string, CachedModelData>();
                foreach(var item in CachedData)
                {
                    result[item.Key] = item.Value;
                }

                return result;
            }
        }
    }
}
