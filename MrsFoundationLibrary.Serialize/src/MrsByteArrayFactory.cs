/*
 * Encodes byte and sbyte arrays as raw runs of bytes. Serialize writes the null marker for a null
 * array; otherwise it writes a length header from SetLengthHeaderInfo followed by the bytes, and
 * returns header plus length. Deserialize accepts three forms: the null marker; the typed array
 * form, decoding each element through the single-value factory; and the length form, copying the
 * run in one block. In each form, size is set to the full record length.
 */
using System;
using System.Collections.Generic;

namespace MrsFoundationLibrary.Serialize
{
    /// <summary>
    /// A byte array is its bytes as they are behind code 0x73, 0x74 or 0x75 and a one-, two- or
    /// four-byte length. A typed array header (0x60 to 0x72) with one byte record per element, as
    /// a List of bytes writes it, is read too.
    /// </summary>
    internal sealed class MrsByteArrayFactory : IMrsBinaryFactory, IMrsBinaryFactory<byte[]>
    {
        /// <summary>
        /// A shared instance; the factory keeps no state, so one instance serves every call.
        /// </summary>
        public static readonly MrsByteArrayFactory Factory = new MrsByteArrayFactory();

        public int Serialize(IMrsTypeProvider provider, ref byte[] buffer, int offset, byte[] value)
        {
            if (value == null)
            {
                return MrsNullFactory.Factory.Serialize(provider, ref buffer, offset, Null.Self);
            }

            // Example: three bytes are written as 0x73, 0x03 and then the three bytes, returning
            // 5. 300 bytes are written as 0x74, 0x2C, 0x01 and then the bytes, returning 303.
            return Serialize(provider, ref buffer, offset, value, value.Length);
        }

        /// <summary>
        /// Writes the first length bytes of value; collections pass their count.
        /// </summary>
        public int Serialize(IMrsTypeProvider provider, ref byte[] buffer, int offset, IEnumerable<byte> value, int length)
        {
            int head = MrsArrayFactoryHelper.SetLengthHeaderInfo(ref buffer, offset, 0x73, (uint)length);
            offset += head;
            // Grows buffer for the payload before either copy path writes into it.
            MrsBufferCheck.CheckWriteBuffer(ref buffer, offset, length);

            byte[] array = value as byte[];
            if (array != null)
            {
                // Precondition: length must not exceed array.Length, or BlockCopy throws
                // ArgumentException.
                Buffer.BlockCopy(array, 0, buffer, offset, length);
            }
            else
            {
                int last = offset + length;
                using (var tor = value.GetEnumerator())
                {
                    // Stops after length bytes, so a longer sequence is cut off.
                    while (offset < last && tor.MoveNext())
                    {
                        buffer[offset++] = tor.Current;
                    }
                }
            }
            return head + length;
        }

        public byte[] Deserialize(IMrsTypeProvider provider, byte[] buffer, int offset, out int size)
        {
            if (Null.IsNullType(buffer, offset))
            {
                size = 1;
                return null;
            }

            int start = offset;
            byte[] values;
            // Codes 0x60 to 0x72 are the typed array header that a List of bytes produces. Any
            // other code must be 0x73 to 0x75, or GetLengthHeaderInfo throws the mismatch error.
            if (buffer[offset] >= 0x60 && buffer[offset] <= 0x72)
            {
                uint count = MrsArrayFactoryHelper.GetArrayHeaderInfo(buffer, offset, out size);
                offset += size;
                // Bounds the allocation by the bytes left, so a bad count can't request a huge
                // array.
                if ((long)count > (long)buffer.Length - offset)
                {
                    throw new InvalidOperationException(string.Format("Error: array size({0}) exceeds remaining buffer", count));
                }
                values = new byte[count];
                for (int i = 0; i < values.Length; i++)
                {
                    // size is reused for each element record and is reset to the whole record
                    // length at the end.
                    values[i] = MrsUInt8Factory.Factory.Deserialize(provider, buffer, offset, out size);
                    offset += size;
                }
            }
            else
            {
                uint length = MrsArrayFactoryHelper.GetLengthHeaderInfo(buffer, offset, 0x73, out size);
                offset += size;
                if ((long)length > (long)buffer.Length - offset)
                {
                    throw new InvalidOperationException(string.Format("Error: array size({0}) exceeds remaining buffer", length));
                }
                values = new byte[length];
                Buffer.BlockCopy(buffer, offset, values, 0, (int)length);
                offset += (int)length;
            }

            // Covers header and payload in both branches; for example, 0x73, 0x02 and two bytes
            // give 4.
            size = offset - start;
            return values;
        }
    }

    /// <summary>
    /// The sbyte counterpart of MrsByteArrayFactory, with codes 0x76, 0x77 and 0x78; each sbyte is
    /// stored as its two's-complement byte.
    /// </summary>
    internal sealed class MrsSByteArrayFactory : IMrsBinaryFactory, IMrsBinaryFactory<sbyte[]>
    {
        public static readonly MrsSByteArrayFactory Factory = new MrsSByteArrayFactory();

        public int Serialize(IMrsTypeProvider provider, ref byte[] buffer, int offset, sbyte[] value)
        {
            if (value == null)
            {
                return MrsNullFactory.Factory.Serialize(provider, ref buffer, offset, Null.Self);
            }

            return Serialize(provider, ref buffer, offset, value, value.Length);
        }

        public int Serialize(IMrsTypeProvider provider, ref byte[] buffer, int offset, IEnumerable<sbyte> value, int length)
        {
            int head = MrsArrayFactoryHelper.SetLengthHeaderInfo(ref buffer, offset, 0x76, (uint)length);
            offset += head;
            MrsBufferCheck.CheckWriteBuffer(ref buffer, offset, length);

            sbyte[] array = value as sbyte[];
            if (array != null)
            {
                // BlockCopy works on raw bytes, so each sbyte goes out as its two's-complement bit
                // pattern without a cast.
                Buffer.BlockCopy(array, 0, buffer, offset, length);
            }
            else
            {
                int last = offset + length;
                using (var tor = value.GetEnumerator())
                {
                    while (offset < last && tor.MoveNext())
                    {
                        // The cast keeps the bit pattern, so -1 is written as 0xFF.
                        buffer[offset++] = (byte)tor.Current;
                    }
                }
            }
            return head + length;
        }

        public sbyte[] Deserialize(IMrsTypeProvider provider, byte[] buffer, int offset, out int size)
        {
            if (Null.IsNullType(buffer, offset))
            {
                size = 1;
                return null;
            }

            int start = offset;
            sbyte[] values;
            if (buffer[offset] >= 0x60 && buffer[offset] <= 0x72)
            {
                uint count = MrsArrayFactoryHelper.GetArrayHeaderInfo(buffer, offset, out size);
                offset += size;
                if ((long)count > (long)buffer.Length - offset)
                {
                    throw new InvalidOperationException(string.Format("Error: array size({0}) exceeds remaining buffer", count));
                }
                values = new sbyte[count];
                for (int i = 0; i < values.Length; i++)
                {
                    // Elements come through the sbyte factory, mirroring the byte path.
                    values[i] = MrsInt8Factory.Factory.Deserialize(provider, buffer, offset, out size);
                    offset += size;
                }
            }
            else
            {
                // Codes 0x73 to 0x75 fall below 0x76, so a byte array record read here throws the
                // mismatch error.
                uint length = MrsArrayFactoryHelper.GetLengthHeaderInfo(buffer, offset, 0x76, out size);
                offset += size;
                if ((long)length > (long)buffer.Length - offset)
                {
                    throw new InvalidOperationException(string.Format("Error: array size({0}) exceeds remaining buffer", length));
                }
                values = new sbyte[length];
                // Copies the bytes back unchanged, so 0xFF reads as -1.
                Buffer.BlockCopy(buffer, offset, values, 0, (int)length);
                offset += (int)length;
            }

            size = offset - start;
            return values;
        }
    }
}
