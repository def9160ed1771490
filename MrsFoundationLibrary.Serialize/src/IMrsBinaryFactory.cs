using System;

namespace MrsFoundationLibrary.Serialize
{
    /// <summary>
    /// Untyped face of every encoder, so providers can keep encoders of different types in one
    /// table and hand them out by Type.
    /// </summary>
    public interface IMrsBinaryFactory
    {
    }

    /// <summary>
    /// Encodes and decodes one T. Serialize writes at offset (growing buffer through ref when it is
    /// null or too short) and returns the bytes written; Deserialize reads at offset and sets size
    /// to the bytes read, so callers step to the next record by adding it.
    /// </summary>
    public interface IMrsBinaryFactory<T> : IMrsBinaryFactory
    {
        int Serialize(IMrsTypeProvider provider, ref byte[] buffer, int offset, T value);

        T Deserialize(IMrsTypeProvider provider, byte[] buffer, int offset, out int size);
    }

    /// <summary>
    /// Hands out the encoder for a type, or null when it has none.
    /// </summary>
    public interface IMrsTypeProvider
    {
        IMrsBinaryFactory GetTypeFactory(Type type);

        IMrsBinaryFactory<T> GetFactory<T>();
    }

    internal interface IMrsCacheMemory<T>
    {
        bool Empty { get; }

        int Count { get; }

        bool TryGetCache(T value, out byte[] buffer);

        void SetCache(T value, byte[] buffer);

        void RemoveAt(T value);

        void RemoveAll();
    }

    internal interface IMrsCacheMemoryServer
    {
        IMrsCacheMemory<T> GetServer<T>();

        bool TryGetCache<T>(T value, out byte[] buffer);

        void SetCache<T>(T value, byte[] buffer);

        void RemoveAt<T>(T value);

        void RemoveAll<T>();
    }

    /// <summary>
    /// The value a null record stands for: one byte, type code 1, with no payload.
    /// </summary>
    public sealed class Null
    {
        public static readonly Null Self = new Null();

        private Null()
        {
        }

        public static bool IsNullType(byte[] buffer, int offset)
        {
            return buffer[offset] == 1;
        }
    }

    internal static class MrsMemory
    {
        /// <summary>
        /// The largest value the three-byte integer forms hold.
        /// </summary>
        public const uint MaximumUInt24 = 0xFFFFFF;
    }
}
