using System;

namespace MrsFoundationLibrary.Serialize
{
    /// <summary>
    /// Writes and reads the count header of a typed array. A count up to 15 is one byte, 0x60 plus
    /// the count; larger counts are 0x70, 0x71 or 0x72 followed by one, two or four count bytes,
    /// low byte first. The object portal sends codes 0x60 to 0x72 to the typed array factories.
    /// </summary>
    public static class MrsArrayFactoryHelper
    {
        public static int SetArrayHeaderInfo(ref byte[] buffer, int offset, uint write_count)
        {
            if (write_count <= 0xF)
            {
                MrsBufferCheck.CheckWriteBuffer(ref buffer, offset, 1);
                buffer[offset] = (byte)(0x60 | write_count);
                return 1;
            }

            return SetLengthHeaderInfo(ref buffer, offset, 0x70, write_count);
        }

        public static uint GetArrayHeaderInfo(byte[] buffer, int offset, out int size)
        {
            byte type = buffer[offset];
            if (type >= 0x70 && type <= 0x72)
            {
                return GetLengthHeaderInfo(buffer, offset, 0x70, out size);
            }

            // Any other code reads as a zero count of one byte, as with the map and object array
            // headers.
            size = 1;
            if (type >= 0x60 && type <= 0x6F)
            {
                return (uint)(type & 0x0F);
            }
            return 0;
        }

        /// <summary>
        /// The length forms shared by arrays, byte arrays and strings: code for a one-byte length,
        /// code + 1 for two bytes and code + 2 for four bytes, low byte first.
        /// </summary>
        internal static int SetLengthHeaderInfo(ref byte[] buffer, int offset, byte code, uint write_count)
        {
            if (write_count <= 0xFF)
            {
                MrsBufferCheck.CheckWriteBuffer(ref buffer, offset, 2);
                buffer[offset] = code;
                buffer[offset + 1] = (byte)write_count;
                return 2;
            }
            if (write_count <= 0xFFFF)
            {
                MrsBufferCheck.CheckWriteBuffer(ref buffer, offset, 3);
                buffer[offset] = (byte)(code + 1);
                buffer[offset + 1] = (byte)write_count;
                buffer[offset + 2] = (byte)(write_count >> 8);
                return 3;
            }

            MrsBufferCheck.CheckWriteBuffer(ref buffer, offset, 5);
            buffer[offset] = (byte)(code + 2);
            buffer[offset + 1] = (byte)write_count;
            buffer[offset + 2] = (byte)(write_count >> 8);
            buffer[offset + 3] = (byte)(write_count >> 16);
            buffer[offset + 4] = (byte)(write_count >> 24);
            return 5;
        }

        internal static uint GetLengthHeaderInfo(byte[] buffer, int offset, byte code, out int size)
        {
            switch (buffer[offset] - code)
            {
            case 0:
                size = 2;
                return buffer[offset + 1];
            case 1:
                size = 3;
                return (uint)buffer[offset + 2] << 8 | buffer[offset + 1];
            case 2:
                size = 5;
                return (uint)buffer[offset + 4] << 24 | (uint)buffer[offset + 3] << 16 | (uint)buffer[offset + 2] << 8 | buffer[offset + 1];
            default:
                throw new InvalidOperationException(string.Format("Error: miss match type code({0})", buffer[offset]));
            }
        }
    }
}
