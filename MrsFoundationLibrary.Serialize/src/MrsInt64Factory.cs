/*
 * Variable-length encodings for Int64 and UInt64. Each value is written as a type code, a byte
 * count, and then that many little-endian bytes, using the smallest of 1, 2, 3, 4 or 8 bytes that
 * holds it; zero is one code byte alone. MrsInt64Factory uses separate codes for signed and
 * unsigned widths and decodes through the inherited Lookup table that its constructor fills.
 * MrsUInt64Factory uses one code for every width and switches on the count byte. An unknown
 * leading byte gives 0 with size 1 for Int64, but throws for UInt64.
 */
using System;

namespace MrsFoundationLibrary.Serialize
{
    internal class MrsInt64Factory : MrsFactoryBase<Int64>, IMrsBinaryFactory<Int64>
    {
        public static readonly MrsInt64Factory Factory = new MrsInt64Factory();

        public MrsInt64Factory()
        {
            // Codes: 73 is zero; 187 and 186 are one byte, unsigned and signed; 189 and 188 are
            // two bytes; 190 is three bytes, unsigned only; 192 and 191 are four bytes; 193 is
            // eight bytes for both signs.
            Lookup[73] = DecodeInt64_Zero;

            Lookup[187] = DecodeInt64_Len8_U;
            Lookup[186] = DecodeInt64_Len8_S;

            Lookup[189] = DecodeInt64_Len16_U;
            Lookup[188] = DecodeInt64_Len16_S;

            Lookup[190] = DecodeInt64_Len24_U;

            Lookup[192] = DecodeInt64_Len32_U;
            Lookup[191] = DecodeInt64_Len32_S;

            Lookup[193] = DecodeInt64_Len64;
        }

        public int Serialize(IMrsTypeProvider provider, ref byte[] buffer, int offset, Int64 value)
        {
            if (value == 0)
            {
                MrsBufferCheck.CheckWriteBuffer(ref buffer, offset, 1);

                buffer[offset] = 73;

                return 1;
            }
            else if (value > 0)
            {
                // Positive values from 1 to 255 take 3 bytes; for example, 200 becomes 187, 1,
                // 200.
                if (value <= byte.MaxValue)
                {
                    MrsBufferCheck.CheckWriteBuffer(ref buffer, offset, 3);

                    buffer[offset] = 187;
                    buffer[offset + 1] = 1;

                    buffer[offset + 2] = (byte)(value);

                    return 3;
                }
                else if (value <= ushort.MaxValue)
                {
                    MrsBufferCheck.CheckWriteBuffer(ref buffer, offset, 4);

                    buffer[offset] = 189;
                    buffer[offset + 1] = 2;

                    buffer[offset + 2] = (byte)(value);
                    buffer[offset + 3] = (byte)(value >> 8);

                    return 4;
                }
                else if (value <= MrsMemory.MaximumUInt24)
                {
                    MrsBufferCheck.CheckWriteBuffer(ref buffer, offset, 5);

                    buffer[offset] = 190;
                    buffer[offset + 1] = 3;

                    buffer[offset + 2] = (byte)(value);
                    buffer[offset + 3] = (byte)(value >> 8);
                    buffer[offset + 4] = (byte)(value >> 16);

                    return 5;
                }
                else if (value <= uint.MaxValue)
                {
                    MrsBufferCheck.CheckWriteBuffer(ref buffer, offset, 6);

                    buffer[offset] = 192;
                    buffer[offset + 1] = 4;

                    buffer[offset + 2] = (byte)(value);
                    buffer[offset + 3] = (byte)(value >> 8);
                    buffer[offset + 4] = (byte)(value >> 16);
                    buffer[offset + 5] = (byte)(value >> 24);

                    return 6;
                }
                else
                {
                    MrsBufferCheck.CheckWriteBuffer(ref buffer, offset, 10);

                    buffer[offset] = 193;
                    buffer[offset + 1] = 8;

                    buffer[offset + 2] = (byte)(value);
                    buffer[offset + 3] = (byte)(value >> 8);
                    buffer[offset + 4] = (byte)(value >> 16);
                    buffer[offset + 5] = (byte)(value >> 24);
                    buffer[offset + 6] = (byte)(value >> 32);
                    buffer[offset + 7] = (byte)(value >> 40);
                    buffer[offset + 8] = (byte)(value >> 48);
                    buffer[offset + 9] = (byte)(value >> 56);

                    return 10;
                }
            }
            else
            {
                // Values from -1 down to -128 take 3 bytes; for example, -1 becomes 186, 1, 255,
                // and the sbyte cast in the decoder turns 255 back into -1.
                if (value >= sbyte.MinValue)
                {
                    MrsBufferCheck.CheckWriteBuffer(ref buffer, offset, 3);

                    buffer[offset] = 186;
                    buffer[offset + 1] = 1;

                    buffer[offset + 2] = (byte)(value);

                    return 3;
                }
                else if (value >= short.MinValue)
                {
                    MrsBufferCheck.CheckWriteBuffer(ref buffer, offset, 4);

                    buffer[offset] = 188;
                    buffer[offset + 1] = 2;

                    buffer[offset + 2] = (byte)(value);
                    buffer[offset + 3] = (byte)(value >> 8);

                    return 4;
                }
                else if (value >= int.MinValue)
                {
                    MrsBufferCheck.CheckWriteBuffer(ref buffer, offset, 6);

                    buffer[offset] = 191;
                    buffer[offset + 1] = 4;

                    buffer[offset + 2] = (byte)(value);
                    buffer[offset + 3] = (byte)(value >> 8);
                    buffer[offset + 4] = (byte)(value >> 16);
                    buffer[offset + 5] = (byte)(value >> 24);

                    return 6;
                }
                else
                {
                    MrsBufferCheck.CheckWriteBuffer(ref buffer, offset, 10);

                    buffer[offset] = 193;
                    buffer[offset + 1] = 8;

                    buffer[offset + 2] = (byte)(value);
                    buffer[offset + 3] = (byte)(value >> 8);
                    buffer[offset + 4] = (byte)(value >> 16);
                    buffer[offset + 5] = (byte)(value >> 24);
                    buffer[offset + 6] = (byte)(value >> 32);
                    buffer[offset + 7] = (byte)(value >> 40);
                    buffer[offset + 8] = (byte)(value >> 48);
                    buffer[offset + 9] = (byte)(value >> 56);

                    return 10;
                }
            }
        }

        public Int64 Deserialize(IMrsTypeProvider provider, byte[] buffer, int offset, out int size)
        {
            // Dispatches only on the leading code, not the count byte; a code with no registered
            // decoder returns 0 with size 1 instead of throwing.
            return Lookup[buffer[offset]](provider, buffer, offset, out size);
        }

        public static Int64 DecodeInt64_Zero(IMrsTypeProvider provider, byte[] buffer, int offset, out int size)
        {
            size = 1;

            return 0;
        }

        public static Int64 DecodeInt64_Len8_U(IMrsTypeProvider provider, byte[] buffer, int offset, out int size)
        {
            size = 3;

            return buffer[offset + 2];
        }

        public static Int64 DecodeInt64_Len8_S(IMrsTypeProvider provider, byte[] buffer, int offset, out int size)
        {
            size = 3;

            return (sbyte)(buffer[offset + 2]);
        }

        public static Int64 DecodeInt64_Len16_U(IMrsTypeProvider provider, byte[] buffer, int offset, out int size)
        {
            size = 4;

            // Byte shifts are done in int; for example, bytes 44 and 1 give 1 << 8 | 44, which is
            // 300.
            return (ushort)(buffer[offset + 3] << 8 | buffer[offset + 2]);
        }

        public static Int64 DecodeInt64_Len16_S(IMrsTypeProvider provider, byte[] buffer, int offset, out int size)
        {
            size = 4;

            // The short cast sign-extends: bytes 56 and 255 give 65336, which becomes -200.
            return (short)(buffer[offset + 3] << 8 | buffer[offset + 2]);
        }

        public static Int64 DecodeInt64_Len24_U(IMrsTypeProvider provider, byte[] buffer, int offset, out int size)
        {
            size = 5;

            // The uint cast keeps the result non-negative before it widens to Int64.
            return (uint)(buffer[offset + 4] << 16 | buffer[offset + 3] << 8 | buffer[offset + 2]);
        }

        public static Int64 DecodeInt64_Len32_U(IMrsTypeProvider provider, byte[] buffer, int offset, out int size)
        {
            size = 6;

            // A top byte of 128 or more sets bit 31 of the int result, making it negative; the
            // uint cast restores the range 0 to 4294967295, so bytes 255, 255, 255, 255 give
            // 4294967295.
            return (uint)(buffer[offset + 5] << 24 | buffer[offset + 4] << 16 | buffer[offset + 3] << 8 | buffer[offset + 2]);
        }

        public static Int64 DecodeInt64_Len32_S(IMrsTypeProvider provider, byte[] buffer, int offset, out int size)
        {
            size = 6;

            // The int cast keeps the sign, so the same four bytes of 255 give -1 under code 191.
            return (int)(buffer[offset + 5] << 24 | buffer[offset + 4] << 16 | buffer[offset + 3] << 8 | buffer[offset + 2]);
        }

        public static Int64 DecodeInt64_Len64(IMrsTypeProvider provider, byte[] buffer, int offset, out int size)
        {
            size = 10;

            // Each byte is widened to Int64 before shifting, because an int shift uses only the
            // low five bits of the count and would turn << 56 into << 24.
            return (Int64)buffer[offset + 9] << 56 | (Int64)buffer[offset + 8] << 48 | (Int64)buffer[offset + 7] << 40 | (Int64)buffer[offset + 6] << 32 | (Int64)buffer[offset + 5] << 24 | (Int64)buffer[offset + 4] << 16 | (Int64)buffer[offset + 3] << 8 | (Int64)buffer[offset + 2];
        }
    }

    internal class MrsUInt64Factory : IMrsBinaryFactory<UInt64>
    {
        public static readonly MrsUInt64Factory Factory = new MrsUInt64Factory();

        public int Serialize(IMrsTypeProvider provider, ref byte[] buffer, int offset, UInt64 value)
        {
            // Zero uses its own code, 74, and takes one byte.
            if (value == 0)
            {
                MrsBufferCheck.CheckWriteBuffer(ref buffer, offset, 1);

                buffer[offset] = 74;

                return 1;
            }
            else if (value <= byte.MaxValue)
            {
                MrsBufferCheck.CheckWriteBuffer(ref buffer, offset, 3);

                buffer[offset] = 12;
                buffer[offset + 1] = 1;

                buffer[offset + 2] = (byte)(value);

                return 3;
            }
            else if (value <= ushort.MaxValue)
            {
                MrsBufferCheck.CheckWriteBuffer(ref buffer, offset, 4);

                buffer[offset] = 12;
                buffer[offset + 1] = 2;

                buffer[offset + 2] = (byte)(value);
                buffer[offset + 3] = (byte)(value >> 8);

                return 4;
            }
            else if (value <= MrsMemory.MaximumUInt24)
            {
                MrsBufferCheck.CheckWriteBuffer(ref buffer, offset, 5);

                buffer[offset] = 12;
                buffer[offset + 1] = 3;

                buffer[offset + 2] = (byte)(value);
                buffer[offset + 3] = (byte)(value >> 8);
                buffer[offset + 4] = (byte)(value >> 16);

                return 5;
            }
            else if (value <= uint.MaxValue)
            {
                MrsBufferCheck.CheckWriteBuffer(ref buffer, offset, 6);

                buffer[offset] = 12;
                buffer[offset + 1] = 4;

                buffer[offset + 2] = (byte)(value);
                buffer[offset + 3] = (byte)(value >> 8);
                buffer[offset + 4] = (byte)(value >> 16);
                buffer[offset + 5] = (byte)(value >> 24);

                return 6;
            }
            else
            {
                MrsBufferCheck.CheckWriteBuffer(ref buffer, offset, 10);

                buffer[offset] = 12;
                buffer[offset + 1] = 8;

                buffer[offset + 2] = (byte)(value);
                buffer[offset + 3] = (byte)(value >> 8);
                buffer[offset + 4] = (byte)(value >> 16);
                buffer[offset + 5] = (byte)(value >> 24);
                buffer[offset + 6] = (byte)(value >> 32);
                buffer[offset + 7] = (byte)(value >> 40);
                buffer[offset + 8] = (byte)(value >> 48);
                buffer[offset + 9] = (byte)(value >> 56);

                return 10;
            }
        }

        public UInt64 Deserialize(IMrsTypeProvider provider, byte[] buffer, int offset, out int size)
        {
            if (buffer[offset] != 12
                && buffer[offset] != 74)
            {
                throw new InvalidOperationException(string.Format("Error: miss match type code({0})", buffer[offset]));
            }

            if (buffer[offset] == 74)
            {
                size = 1;

                return 0L;
            }

            // Counts 1 to 3 fit in int arithmetic without touching the sign bit; any count other
            // than 1 to 4 is read as eight bytes.
            switch (buffer[offset + 1])
            {
            case 1:
                size = 3;

                return buffer[offset + 2];
            case 2:
                size = 4;
                return (UInt64)(buffer[offset + 3] << 8 | buffer[offset + 2]);
            case 3:
                size = 5;

                return (UInt64)(buffer[offset + 4] << 16 | buffer[offset + 3] << 8 | buffer[offset + 2]);
            case 4:
                size = 6;

                // Casting to UInt64 before shifting stops a top byte of 128 or more from giving a
                // negative int that would sign-extend when widened.
                return (UInt64)buffer[offset + 5] << 24 | (UInt64)buffer[offset + 4] << 16 | (UInt64)buffer[offset + 3] << 8 | buffer[offset + 2];
            default:
                size = 10;

                return (UInt64)buffer[offset + 9] << 56 | (UInt64)buffer[offset + 8] << 48 | (UInt64)buffer[offset + 7] << 40 | (UInt64)buffer[offset + 6] << 32 | (UInt64)buffer[offset + 5] << 24 | (UInt64)buffer[offset + 4] << 16 | (UInt64)buffer[offset + 3] << 8 | buffer[offset + 2];

            }
        }

    }
}
