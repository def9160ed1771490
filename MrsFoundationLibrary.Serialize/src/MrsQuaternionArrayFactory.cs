/*
 * Encodes a Quaternion array as a count header followed by each element written by
 * MrsUnityEngineQuaternionFactory, or as the one-byte null marker when the array is null.
 * Deserialize tests for that marker before reading a header. It then adds up each element's
 * reported size so the caller can step past the whole array.
 */
using System;
using UnityEngine;

namespace MrsFoundationLibrary.Serialize
{
    internal class MrsQuaternionArrayFactory : IMrsBinaryFactory, IMrsBinaryFactory<Quaternion[]>
    {
        public static readonly MrsQuaternionArrayFactory Factory = new MrsQuaternionArrayFactory();

        public int Serialize(IMrsTypeProvider provider, ref byte[] buffer, int offset, Quaternion[] value)
        {
            if (value == null)
            {
                return MrsNullFactory.Factory.Serialize(provider, ref buffer, offset, Null.Self);
            }

            var start_offset = offset;
            offset += MrsArrayFactoryHelper.SetArrayHeaderInfo(ref buffer, offset, (uint)value.Length);
            for (int i = 0; i < value.Length; i++)
            {
                offset += MrsUnityEngineQuaternionFactory.Factory.Serialize(provider, ref buffer, offset, value[i]);
            }
            return offset - start_offset;
        }

        public Quaternion[] Deserialize(IMrsTypeProvider provider, byte[] buffer, int offset, out int size)
        {
            // A null marker takes one byte and gives back null.
            if (Null.IsNullType(buffer, offset))
            {
                size = 1;
                return null;
            }

            var start_offset = offset;
            var array_size = MrsArrayFactoryHelper.GetArrayHeaderInfo(buffer, offset, out size);
            // A stored count of zero also gives null, not an empty array, with size reported as 1.
            if (array_size == 0)
            {
                size = 1;
                return null;
            }
            offset += size;
            // The count is widened to long and checked against the bytes left before allocating,
            // so 5 bytes left and a count of 6 throws.
            if ((long)array_size > (long)buffer.Length - offset)
            {
                throw new InvalidOperationException(string.Format("Error: array size({0}) exceeds remaining buffer", array_size));
            }

            var values = new Quaternion[array_size];
            for (int i = 0; i < values.Length; i++)
            {
                values[i] = MrsUnityEngineQuaternionFactory.Factory.Deserialize(provider, buffer, offset, out size);
                offset += size;
            }

            // Total span from the header start to the end of the last quaternion.
            size = (offset - start_offset);
            return values;
        }
    }
}
