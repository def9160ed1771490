/*
 * Encodes booleans, bytes, chars, 16-bit and 32-bit integers as a type-code byte, sometimes
 * followed by a length byte and the value's bytes least significant first. For the numeric and
 * char types zero has its own one-byte code, and wider types pick the narrowest form that holds
 * the value. Each Serialize grows the buffer through MrsBufferCheck before writing and returns the
 * bytes written. Each Deserialize reports through size how far the caller must move. The signed
 * factories decode through a Lookup table indexed by code byte; the others test the code directly
 * and throw on an unknown one.
 */
using System;
using System.Runtime.ExceptionServices;

namespace MrsFoundationLibrary.Serialize
{
    /// <summary>
    /// A boolean is the code byte alone, 64 for true and 65 for false, so it never carries a
    /// payload.
    /// </summary>
    internal class MrsBooleanFactory : IMrsBinaryFactory, IMrsBinaryFactory<bool>
    {
        public static readonly MrsBooleanFactory Factory = new MrsBooleanFactory();

        public int Serialize(IMrsTypeProvider provider, ref byte[] buffer, int offset, bool value)
        {
            MrsBufferCheck.CheckWriteBuffer(ref buffer, offset, 1);
            buffer[offset] = value == true ? (byte)64 : (byte)65;
            return 1;
        }

        public bool Deserialize(IMrsTypeProvider provider, byte[] buffer, int offset, out int size)
        {
            // Any other code throws instead of being read as false.
            if ((buffer[offset] != 64) && (buffer[offset] != 65))
            {
                throw new InvalidOperationException(string.Format("Error: miss match type code({0})", buffer[offset]));
            }
            size = 1;
            return buffer[offset] == 64 ? true : false;
        }
    }

    internal class MrsInt8Factory : MrsFactoryBase<SByte>, IMrsBinaryFactory, IMrsBinaryFactory<SByte>
    {
        public static readonly MrsInt8Factory Factory = new MrsInt8Factory();

        /// <summary>
        /// Lookup is indexed by the code byte, and each entry decodes one value; only the two codes
        /// this class writes are registered here.
        /// </summary>
        public MrsInt8Factory()
        {
            Lookup[66] = DecodeSByte_Zero;
            Lookup[4] = DecodeSByte;
        }


        /// <summary>
        /// Zero is written as code 66 alone; any other value is code 4 plus its two's-complement
        /// byte, so -1 becomes 4, 0xFF.
        /// </summary>
        public int Serialize(IMrsTypeProvider provider, ref byte[] buffer, int offset, sbyte value)
        {
            if (value == 0)
            {
                MrsBufferCheck.CheckWriteBuffer(ref buffer, offset, 1);
                buffer[offset + 0] = 66;
                return 1;
            }

            MrsBufferCheck.CheckWriteBuffer(ref buffer, offset, 2);
            buffer[offset + 0] = 4;
            buffer[offset + 1] = (byte)value;
            return 2;
        }

        public SByte Deserialize(IMrsTypeProvider provider, byte[] buffer, int offset, out int size)
        {
            // The first byte picks the decoder, so only codes 66 and 4 have a decoder from this
            // class.
            return Lookup[buffer[offset]](provider, buffer, offset, out size);
        }

        public static SByte DecodeSByte_Zero(IMrsTypeProvider provider, byte[] buffer, int offset, out int size)
        {
            size = 1;
            return 0;
        }

        public static SByte DecodeSByte(IMrsTypeProvider provider, byte[] buffer, int offset, out int size)
        {
            size = 2;
            // Casting back to sbyte restores the sign: 0xFF reads as -1.
            return (sbyte)buffer[offset + 1];
        }
    }

    internal class MrsUInt8Factory : IMrsBinaryFactory, IMrsBinaryFactory<byte>
    {
        public static readonly MrsUInt8Factory Factory = new MrsUInt8Factory();

        /// <summary>
        /// Zero is code 67 alone; any other byte is code 5 followed by the byte, two bytes in all.
        /// </summary>
        public int Serialize(IMrsTypeProvider provider, ref byte[] buffer, int offset, byte value)
        {
            if (value == 0)
            {
                MrsBufferCheck.CheckWriteBuffer(ref buffer, offset, 1);
                buffer[offset + 0] = 67;
                return 1;
            }

            MrsBufferCheck.CheckWriteBuffer(ref buffer, offset, 2);
            buffer[offset + 0] = 5;
            buffer[offset + 1] = value;

            return 2;
        }

        public byte Deserialize(IMrsTypeProvider provider, byte[] buffer, int offset, out int size)
        {
            // Only codes 67 and 5 are accepted; the byte after code 5 is returned unchanged.
            if ((buffer[offset] != 67) && (buffer[offset] != 5))
            {
                throw new InvalidOperationException(string.Format("Error: miss match type code({0})", buffer[offset]));
            }
            if (buffer[offset] == 67)
            {
                size = 1;
                return 0;
            }
            size = 2;
            return buffer[offset + 1];
        }
    }

    internal class MrsCharFactory : IMrsBinaryFactory, IMrsBinaryFactory<char>
    {
        public static readonly MrsCharFactory Factory = new MrsCharFactory();

        public int Serialize(IMrsTypeProvider provider, ref byte[] buffer, int offset, char value)
        {
            if (value == '\0')
            {
                MrsBufferCheck.CheckWriteBuffer(ref buffer, offset, 1);
                buffer[offset + 0] = 68;
                return 1;
            }

            if (value <= 0xff)
            {
                MrsBufferCheck.CheckWriteBuffer(ref buffer, offset, 3);
                buffer[offset + 0] = 6;
                buffer[offset + 1] = 1;
                buffer[offset + 2] = (byte)value;
                return 3;
            }

            MrsBufferCheck.CheckWriteBuffer(ref buffer, offset, 4);
            buffer[offset + 0] = 6;
            buffer[offset + 1] = 2;
            buffer[offset + 2] = (byte)value;
            buffer[offset + 3] = (byte)(value >> 8);
            return 4;
        }

        public char Deserialize(IMrsTypeProvider provider, byte[] buffer, int offset, out int size)
        {
            if ((buffer[offset] != 6) && (buffer[offset] != 68))
            {
                throw new InvalidOperationException(string.Format("Error: miss match type code({0})", buffer[offset]));
            }
            if (buffer[offset] == 68)
            {
                size = 1;
                return '\0';
            }

            // The length byte after code 6 picks the width, and any value other than 1 is read as
            // two bytes.
            if (buffer[offset + 1] == 1)
            {
                size = 3;
                return (char)buffer[offset + 2];
            }

            size = 4;
            // Rebuilds the char from the low byte at offset + 2 and the high byte at offset + 3.
            return (char)(buffer[offset + 3] << 8 | buffer[offset + 2]);
        }
    }

    internal class MrsInt16Factory : MrsFactoryBase<Int16>, IMrsBinaryFactory, IMrsBinaryFactory<Int16>
    {
        public static readonly MrsInt16Factory Factory = new MrsInt16Factory();

        /// <summary>
        /// The decoders rely on the code byte alone and skip the length byte that the writer puts
        /// after 176, 177 and 178.
        /// </summary>
        public MrsInt16Factory()
        {
            Lookup[69] = DecodeInt16_Zero;
            // Code 5, the byte factory's non-zero code, is also accepted, so a stored byte reads
            // back as a short; its payload is taken from offset + 1.
            Lookup[5] = DecodeUInt8;
            Lookup[177] = DecodeInt16_Len8_U;
            Lookup[176] = DecodeInt16_Len8_S;
            Lookup[178] = DecodeInt16_Len16;
        }

        /// <summary>
        /// Positive values up to 255 use code 177 with one byte, and negatives down to -128 use 176
        /// with one byte. Everything else uses 178 with two bytes low first. For example, 300
        /// becomes 178, 2, 0x2C, 0x01, and -5 becomes 176, 1, 0xFB.
        /// </summary>
        public int Serialize(IMrsTypeProvider provider, ref byte[] buffer, int offset, short value)
        {
            if (value == 0)
            {
                MrsBufferCheck.CheckWriteBuffer(ref buffer, offset, 1);
                buffer[offset + 0] = 69;
                return 1;
            }

            if (value > 0)
            {
                if (value <= 0xff)
                {
                    MrsBufferCheck.CheckWriteBuffer(ref buffer, offset, 3);
                    buffer[offset + 0] = 177;
                    buffer[offset + 1] = 1;
                    buffer[offset + 2] = (byte)value;
                    return 3;
                }

                MrsBufferCheck.CheckWriteBuffer(ref buffer, offset, 4);
                buffer[offset + 0] = 178;
                buffer[offset + 1] = 2;
                buffer[offset + 2] = (byte)value;
                buffer[offset + 3] = (byte)(value >> 8);
                return 4;
            }
            else
            {
                // Values from -128 to -1 fit one byte, and the 176 decoder restores their sign.
                if (value >= sbyte.MinValue)
                {
                    MrsBufferCheck.CheckWriteBuffer(ref buffer, offset, 3);
                    buffer[offset + 0] = 176;
                    buffer[offset + 1] = 1;
                    buffer[offset + 2] = (byte)value;
                    return 3;
                }

                MrsBufferCheck.CheckWriteBuffer(ref buffer, offset, 4);
                // Both signs share code 178 because the decoder's cast to short restores
                // negatives: -200 is written as 0x38, 0xFF and reads back as 0xFF38, which is
                // -200.
                buffer[offset + 0] = 178;
                buffer[offset + 1] = 2;
                buffer[offset + 2] = (byte)value;
                buffer[offset + 3] = (byte)(value >> 8);
                return 4;
            }
        }

        public Int16 Deserialize(IMrsTypeProvider provider, byte[] buffer, int offset, out int size)
        {
            // The first byte picks the decoder; only the five codes registered in the constructor
            // have one from this class.
            return Lookup[buffer[offset]](provider, buffer, offset, out size);
        }

        public static Int16 DecodeInt16_Zero(IMrsTypeProvider provider, byte[] buffer, int offset, out int size)
        {
            size = 1;
            return 0;
        }

        public static Int16 DecodeUInt8(IMrsTypeProvider provider, byte[] buffer, int offset, out int size)
        {
            size = 2;
            return buffer[offset + 1];
        }

        public static Int16 DecodeInt16_Len8_U(IMrsTypeProvider provider, byte[] buffer, int offset, out int size)
        {
            size = 3;
            // Unsigned payload: 0xFF reads as 255.
            return buffer[offset + 2];
        }

        public static Int16 DecodeInt16_Len8_S(IMrsTypeProvider provider, byte[] buffer, int offset, out int size)
        {
            size = 3;
            // Sign-extends the single payload byte, so 0xFB gives -5.
            return (sbyte)buffer[offset + 2];
        }

        public static Int16 DecodeInt16_Len16(IMrsTypeProvider provider, byte[] buffer, int offset, out int size)
        {
            size = 4;
            // The cast to short makes a set high bit negative, so 0xFF, 0xFF reads as -1.
            return (short)((buffer[offset + 3] << 8) | buffer[offset + 2]);
        }
    }

    internal class MrsUInt16Factory : IMrsBinaryFactory, IMrsBinaryFactory<UInt16>
    {
        public static readonly MrsUInt16Factory Factory = new MrsUInt16Factory();

        /// <summary>
        /// Zero is code 70 alone. Other values use code 8 with length 1 up to 255, or length 2
        /// above that, bytes low first; 0x1234 becomes 8, 2, 0x34, 0x12.
        /// </summary>
        public int Serialize(IMrsTypeProvider provider, ref byte[] buffer, int offset, ushort value)
        {
            if (value == 0)
            {
                MrsBufferCheck.CheckWriteBuffer(ref buffer, offset, 1);
                buffer[offset + 0] = 70;
                return 1;
            }

            if (value <= 0xff)
            {
                MrsBufferCheck.CheckWriteBuffer(ref buffer, offset, 3);
                buffer[offset + 0] = 8;
                buffer[offset + 1] = 1;
                buffer[offset + 2] = (byte)value;
                return 3;
            }

            MrsBufferCheck.CheckWriteBuffer(ref buffer, offset, 4);
            buffer[offset + 0] = 8;
            buffer[offset + 1] = 2;
            buffer[offset + 2] = (byte)value;
            buffer[offset + 3] = (byte)(value >> 8);
            return 4;
        }

        public UInt16 Deserialize(IMrsTypeProvider provider, byte[] buffer, int offset, out int size)
        {
            if ((buffer[offset] != 8) && (buffer[offset] != 70))
            {
                throw new InvalidOperationException(string.Format("Error: miss match type code({0})", buffer[offset]));
            }
            if (buffer[offset] == 70)
            {
                size = 1;
                return 0;
            }

            // As with chars, any length byte other than 1 is read as two bytes.
            if (buffer[offset + 1] == 1)
            {
                size = 3;
                return buffer[offset + 2];
            }

            size = 4;
            return (ushort)(buffer[offset + 3] << 8 | buffer[offset + 2]);
        }
    }

    internal sealed class MrsInt32Factory : MrsFactoryBase<Int32>, IMrsBinaryFactory, IMrsBinaryFactory<Int32>
    {
        public static readonly MrsInt32Factory Factory = new MrsInt32Factory();

        /// <summary>
        /// Each width and sign has its own code byte, so the decoders never read the length byte at
        /// offset + 1. There is no signed 24-bit code, so negatives below -32768 go straight to
        /// 185.
        /// </summary>
        public MrsInt32Factory()
        {
            Lookup[71] = DecodeInt32_Zero;
            Lookup[180] = DecodeInt32_Len8_U;
            Lookup[179] = DecodeInt32_Len8_S;
            Lookup[182] = DecodeInt32_Len16_U;
            Lookup[181] = DecodeInt32_Len16_S;
            Lookup[184] = DecodeInt32_Len24_U;
            Lookup[185] = DecodeInt32_Len32;
        }

        /// <summary>
        /// Range tests run from the narrowest outward, so each value gets the shortest form.
        /// Positives take 3 bytes up to 255, 4 up to 0xFFFF, 5 up to 0xFFFFFF and 6 above that;
        /// negatives take 3 down to -128, 4 down to -32768, and 6 otherwise.
        /// </summary>
        public int Serialize(IMrsTypeProvider provider, ref byte[] buffer, int offset, Int32 value)
        {
            if (value == 0)
            {
                MrsBufferCheck.CheckWriteBuffer(ref buffer, offset, 1);
                buffer[offset + 0] = 71;
                return 1;
            }

            if (value > 0)
            {
                if (value <= 0xff)
                {
                    MrsBufferCheck.CheckWriteBuffer(ref buffer, offset, 3);
                    buffer[offset + 0] = 180;
                    buffer[offset + 1] = 1;
                    buffer[offset + 2] = (byte)value;
                    return 3;
                }
                else if (value <= 0xffff)
                {
                    MrsBufferCheck.CheckWriteBuffer(ref buffer, offset, 4);
                    buffer[offset + 0] = 182;
                    buffer[offset + 1] = 2;
                    buffer[offset + 2] = (byte)value;
                    buffer[offset + 3] = (byte)(value >> 8);
                    return 4;
                }
                else if (value <= 0xffffff)
                {
                    // For example, 70000 (0x011170) becomes 184, 3, 0x70, 0x11, 0x01.
                    MrsBufferCheck.CheckWriteBuffer(ref buffer, offset, 5);
                    buffer[offset + 0] = 184;
                    buffer[offset + 1] = 3;
                    buffer[offset + 2] = (byte)value;
                    buffer[offset + 3] = (byte)(value >> 8);
                    buffer[offset + 4] = (byte)(value >> 16);
                    return 5;
                }

                MrsBufferCheck.CheckWriteBuffer(ref buffer, offset, 6);
                buffer[offset + 0] = 185;
                buffer[offset + 1] = 4;
                buffer[offset + 2] = (byte)value;
                buffer[offset + 3] = (byte)(value >> 8);
                buffer[offset + 4] = (byte)(value >> 16);
                buffer[offset + 5] = (byte)(value >> 24);
                return 6;
            }
            else
            {
                if (value >= sbyte.MinValue)
                {
                    MrsBufferCheck.CheckWriteBuffer(ref buffer, offset, 3);
                    buffer[offset + 0] = 179;
                    buffer[offset + 1] = 1;
                    buffer[offset + 2] = (byte)value;
                    return 3;
                }
                else if (value >= short.MinValue)
                {
                    MrsBufferCheck.CheckWriteBuffer(ref buffer, offset, 4);
                    buffer[offset + 0] = 181;
                    buffer[offset + 1] = 2;
                    buffer[offset + 2] = (byte)value;
                    buffer[offset + 3] = (byte)(value >> 8);
                    return 4;
                }

                // Large negatives share code 185 with large positives: -40000 is written as 0xC0,
                // 0x63, 0xFF, 0xFF, and the decoder's shift by 24 puts the top byte into the sign
                // bit.
                MrsBufferCheck.CheckWriteBuffer(ref buffer, offset, 6);
                buffer[offset + 0] = 185;
                buffer[offset + 1] = 4;
                buffer[offset + 2] = (byte)value;
                buffer[offset + 3] = (byte)(value >> 8);
                buffer[offset + 4] = (byte)(value >> 16);
                buffer[offset + 5] = (byte)(value >> 24);
                return 6;
            }
        }

        public Int32 Deserialize(IMrsTypeProvider provider, byte[] buffer, int offset, out int size)
        {
            // Indexes Lookup with the code byte, so only the seven codes registered in the
            // constructor have a decoder from this class.
            return Lookup[buffer[offset]](provider, buffer, offset, out size);
        }

        public static Int32 DecodeInt32_Zero(IMrsTypeProvider provider, byte[] buffer, int offset, out int size)
        {
            size = 1;
            return 0;
        }

        public static Int32 DecodeInt32_Len8_U(IMrsTypeProvider provider, byte[] buffer, int offset, out int size)
        {
            size = 3;
            return buffer[offset + 2];
        }

        public static Int32 DecodeInt32_Len8_S(IMrsTypeProvider provider, byte[] buffer, int offset, out int size)
        {
            size = 3;
            return (sbyte)buffer[offset + 2];
        }

        public static Int32 DecodeInt32_Len16_U(IMrsTypeProvider provider, byte[] buffer, int offset, out int size)
        {
            size = 4;
            // Left unsigned: bytes 0xFF, 0xFF read as 65535, while the signed variant below casts
            // to short and reads them as -1.
            return buffer[offset + 3] << 8 | buffer[offset + 2];
        }

        public static Int32 DecodeInt32_Len16_S(IMrsTypeProvider provider, byte[] buffer, int offset, out int size)
        {
            size = 4;
            return (short)(buffer[offset + 3] << 8 | buffer[offset + 2]);
        }

        public static Int32 DecodeInt32_Len24_U(IMrsTypeProvider provider, byte[] buffer, int offset, out int size)
        {
            size = 5;
            // Three bytes combined low first; the result's top byte stays zero, so the value is
            // always positive.
            return buffer[offset + 4] << 16 | buffer[offset + 3] << 8 | buffer[offset + 2];
        }

        public static Int32 DecodeInt32_Len32(IMrsTypeProvider provider, byte[] buffer, int offset, out int size)
        {
            size = 6;
            // Four bytes combined low first; the byte shifted by 24 fills the sign bit, so
            // negatives need no cast.
            return buffer[offset + 5] << 24 | buffer[offset + 4] << 16 | buffer[offset + 3] << 8 | buffer[offset + 2];
        }
    }

}
