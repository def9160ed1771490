/*
 * Caches serialized byte buffers in memory, keyed by the source value, with one dictionary for
 * each type T. The outer singleton passes every generic call to the static CacheServer of the
 * nested InternalCacheMemoryServer<T>. Each closed T therefore gets its own dictionary, which the
 * runtime creates once, the first time that T is used. No call takes a lock.
 */
using System.Collections.Generic;

namespace MrsFoundationLibrary.Serialize
{
    internal class MrsCacheMemoryServer : IMrsCacheMemoryServer
    {
        public static readonly MrsCacheMemoryServer ServerInstance = new MrsCacheMemoryServer();

        public IMrsCacheMemory<T> GetServer<T>()
        {
            return InternalCacheMemoryServer<T>.CacheServer;
        }

        public bool TryGetCache<T>(T value, out byte[] buffer)
        {
            return InternalCacheMemoryServer<T>.CacheServer.TryGetCache(value, out buffer);
        }

        public void SetCache<T>(T value, byte[] buffer)
        {
            InternalCacheMemoryServer<T>.CacheServer.SetCache(value, buffer);
        }

        public void RemoveAt<T>(T value)
        {
            InternalCacheMemoryServer<T>.CacheServer.RemoveAt(value);
        }

        public void RemoveAll<T>()
        {
            InternalCacheMemoryServer<T>.CacheServer.RemoveAll();
        }

        internal class InternalCacheMemoryServer<T> : IMrsCacheMemory<T>
        {
            /// <summary>
            /// Each closed generic type has its own copy of this static field, so the int and
            /// string servers keep separate dictionaries.
            /// </summary>
            public static readonly InternalCacheMemoryServer<T> CacheServer = new InternalCacheMemoryServer<T>();

            private Dictionary<T, byte[]> InternalCacheMemory = new Dictionary<T, byte[]>();

            public bool Empty { get { return InternalCacheMemory.Count == 0; } }

            public int Count { get { return InternalCacheMemory.Count; } }

            public bool TryGetCache(T value, out byte[] buffer)
            {
                if (InternalCacheMemory.TryGetValue(value, out buffer))
                {
                    return true;
                }
                else
                {
                    buffer = null;

                    return false;
                }
            }

            public void SetCache(T value, byte[] buffer)
            {
                // Dictionary.Add throws if the value is already a key, so a cached buffer must be
                // removed before it can be replaced.
                InternalCacheMemory.Add(value, buffer);
            }

            public void RemoveAt(T value)
            {
                // Removing a value that is not cached does nothing; the false result of Remove is
                // discarded.
                InternalCacheMemory.Remove(value);
            }

            public void RemoveAll()
            {
                InternalCacheMemory.Clear();
            }

        }
    }
}
