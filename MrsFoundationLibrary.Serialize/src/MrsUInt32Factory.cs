/*
 * Encodes a uint as code 72 for zero, or otherwise as code 10, a count byte of 1 to 4, and that
 * many little-endian bytes, choosing the smallest width that holds the value. Deserialize accepts
 * only codes 10 and 72 and throws on any other. It switches on the count byte, and any count other
 * than 1, 2 or 3 reads four bytes.
 */
using System;

namespace MrsFoundationLibrary.Serialize
{
    internal class MrsUInt32Factory : IMrsBinaryFactory<uint>
    {
        public static readonly MrsUInt32Factory Factory = new MrsUInt32Factory();

        public int Serialize(IMrsTypeProvider provider, ref byte[] buffer, int offset, uint value)
        {
            if (value == 0)
            {
                MrsBufferCheck.CheckWriteBuffer(ref buffer, offset, 1);

                buffer[offset] = 72;

                return 1;
            }
            else if (value <= byte.MaxValue)
            {
                MrsBufferCheck.CheckWriteBuffer(ref buffer, offset, 3);

                buffer[offset] = 10;
                buffer[offset + 1] = 1;

                buffer[offset + 2] = (byte)(value);

                return 3;
            }
            else if (value <= ushort.MaxValue)
            {
                MrsBufferCheck.CheckWriteBuffer(ref buffer, offset, 4);

                buffer[offset] = 10;
                buffer[offset + 1] = 2;

                buffer[offset + 2] = (byte)(value);
                buffer[offset + 3] = (byte)(value >> 8);

                return 4;
            }
            else if (value <= MrsMemory.MaximumUInt24)
            {
                MrsBufferCheck.CheckWriteBuffer(ref buffer, offset, 5);

                buffer[offset] = 10;
                buffer[offset + 1] = 3;

                buffer[offset + 2] = (byte)(value);
                buffer[offset + 3] = (byte)(value >> 8);
                buffer[offset + 4] = (byte)(value >> 16);

                return 5;
            }
            else
            {
                MrsBufferCheck.CheckWriteBuffer(ref buffer, offset, 6);

                buffer[offset] = 10;
                buffer[offset + 1] = 4;

                buffer[offset + 2] = (byte)(value);
                buffer[offset + 3] = (byte)(value >> 8);
                buffer[offset + 4] = (byte)(value >> 16);
                buffer[offset + 5] = (byte)(value >> 24);

                return 6;
            }
        }

        public uint Deserialize(IMrsTypeProvider provider, byte[] buffer, int offset, out int size)
        {
            if (buffer[offset] != 10
                && buffer[offset] != 72)
            {
                throw new InvalidOperationException(string.Format("Error: miss match type code({0})", buffer[offset]));
            }

            if (buffer[offset] == 72)
            {
                size = 1;

                return 0;
            }

            // The count byte decides how many value bytes are read and sets size to that count
            // plus 2.
            switch (buffer[offset + 1])
            {
            case 1:
                size = 3;

                return buffer[offset + 2];
            case 2:
                size = 4;
                // Bytes 44 and 1 decode as 1 << 8 | 44, which is 300.
                return (uint)(buffer[offset + 3] << 8 | buffer[offset + 2]);
            case 3:
                size = 5;

                return (uint)(buffer[offset + 4] << 16 | buffer[offset + 3] << 8 | buffer[offset + 2]);

            default:
                size = 6;

                // Each byte is cast to uint before shifting, so the whole expression is computed
                // in uint and a top byte of 255 cannot go through a negative int.
                return (uint)buffer[offset + 5] << 24 | (uint)buffer[offset + 4] << 16 | (uint)buffer[offset + 3] << 8 | buffer[offset + 2];

            }
        }
    }
}
