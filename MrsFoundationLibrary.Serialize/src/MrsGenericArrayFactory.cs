/*
 * Encodes an array of any element type as a count header followed by each element, using the
 * factory the provider returns for T, and decodes it back in the same order. A null array is
 * written as the one-byte null marker in place of a header. Both directions advance the offset by
 * each piece's reported size, so the size returned covers the header and every element.
 */
using System;

namespace MrsFoundationLibrary.Serialize
{
    internal sealed class MrsGenericArrayFactory<T> : IMrsBinaryFactory, IMrsBinaryFactory<T[]> where T : new()
    {
        public static readonly MrsGenericArrayFactory<T> Factory = new MrsGenericArrayFactory<T>();

        public int Serialize(IMrsTypeProvider provider, ref byte[] buffer, int offset, T[] value)
        {
            if (value == null)
            {
                return MrsNullFactory.Factory.Serialize(provider, ref buffer, offset, Null.Self);
            }

            // The element factory is looked up once per array, not once per element.
            var item_factory = provider.GetFactory<T>();
            var start_offset = offset;
            offset += MrsArrayFactoryHelper.SetArrayHeaderInfo(ref buffer, offset, (uint)value.Length);

            for (int i = 0; i < value.Length; i++)
            {
                offset += item_factory.Serialize(provider, ref buffer, offset, value[i]);
            }
            return offset - start_offset;
        }

        public T[] Deserialize(IMrsTypeProvider provider, byte[] buffer, int offset, out int size)
        {
            var start_offset = offset;
            var array_size = MrsArrayFactoryHelper.GetArrayHeaderInfo(buffer, offset, out size);
            // A stored count of zero gives an empty array, with size left at the header's length.
            if (array_size == 0)
            {
                return new T[0];
            }
            offset += size;
            // Widened to long and checked before allocating, so a count larger than the bytes left
            // throws; for example, 8 bytes left after the header and a count of 9.
            if ((long)array_size > (long)buffer.Length - offset)
            {
                throw new InvalidOperationException(string.Format("Error: array size({0}) exceeds remaining buffer", array_size));
            }

            var item_factory = provider.GetFactory<T>();
            var values = (T[])Array.CreateInstance(typeof(T), array_size);
            for (int i = 0; i < values.Length; i++)
            {
                values[i] = item_factory.Deserialize(provider, buffer, offset, out size);
                offset += size;
            }

            size = (offset - start_offset);
            return values;
        }
    }
}
