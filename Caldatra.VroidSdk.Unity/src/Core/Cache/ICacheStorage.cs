using Caldatra.VroidSdk.IO;

namespace Caldatra.VroidSdk.Cache
{
    /// <summary>
    /// A persisted index of cached entries by key.
    /// </summary>
    public interface ICacheStorage<T>
    {
        /// <summary>
        /// null when the key has no entry.
        /// </summary>
        T GetObject(string key);
        void SetValue(string key, T value);
        void Save();
        /// <summary>
        /// Drops expired entries and those over the storage's limit, deleting their files.
        /// </summary>
        void CleanOldCache(IFileDelete fileDelete);
        /// <summary>
        /// Forgets every entry and removes the index.
        /// </summary>
        void Delete();
    }
}
