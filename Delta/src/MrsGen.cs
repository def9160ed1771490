/*
 * Reads and writes fixed-size values and length-prefixed strings at byte offsets in a buffer.
 * Integers are stored little-endian by shifting, and the signed variants reinterpret the bits of
 * their unsigned forms. Float and double values are copied byte by byte through two
 * explicit-layout structs that overlay the number with its bytes, so they keep the machine's own
 * byte order. get_str and set_str frame a string as a 4-byte length followed by UTF-8 bytes, and
 * return how many bytes they used.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;

/// <summary>
/// Every field starts at the same memory, so FloatValue and the four byte fields are two views of
/// one 4-byte value.
/// </summary>
[StructLayout(LayoutKind.Explicit)]
struct FloatField
{
    [FieldOffset(0)]
    public readonly float FloatValue;

    [FieldOffset(0)]
    public readonly byte ByteField0;

    [FieldOffset(1)]
    public readonly byte ByteField1;

    [FieldOffset(2)]
    public readonly byte ByteField2;

    [FieldOffset(3)]
    public readonly byte ByteField3;

    public FloatField(float value)
    {
        // Assigning default first gives all overlapping fields a definite value before one of them
        // is written, as struct constructors require.
        this = default(FloatField);
        FloatValue = value;
    }

    /// <summary>
    /// Reads the four bytes at offset in memory order, so the float is decoded in the machine's
    /// native byte order.
    /// </summary>
    public FloatField(byte[] buffer, uint offset)
    {
        this = default(FloatField);
        ByteField0 = (byte)buffer[offset];
        ByteField1 = (byte)buffer[offset + 1];
        ByteField2 = (byte)buffer[offset + 2];
        ByteField3 = (byte)buffer[offset + 3];
    }

    public void output(byte[] buf, uint ofs)
    {
        buf[ofs] = ByteField0;
        buf[ofs + 1] = ByteField1;
        buf[ofs + 2] = ByteField2;
        buf[ofs + 3] = ByteField3;
    }
}

/// <summary>
/// The 8-byte counterpart of FloatField, overlaying a double with its bytes.
/// </summary>
[StructLayout(LayoutKind.Explicit)]
struct DoubleField
{
    [FieldOffset(0)]
    public readonly double DoubleValue;

    [FieldOffset(0)]
    public readonly byte ByteField0;

    [FieldOffset(1)]
    public readonly byte ByteField1;

    [FieldOffset(2)]
    public readonly byte ByteField2;

    [FieldOffset(3)]
    public readonly byte ByteField3;

    [FieldOffset(4)]
    public readonly byte ByteField4;

    [FieldOffset(5)]
    public readonly byte ByteField5;

    [FieldOffset(6)]
    public readonly byte ByteField6;

    [FieldOffset(7)]
    public readonly byte ByteField7;

    public DoubleField(double value)
    {
        this = default(DoubleField);
        DoubleValue = value;
    }

    public DoubleField(byte[] buffer, uint offset)
    {
        this = default(DoubleField);
        ByteField0 = (byte)buffer[offset];
        ByteField1 = (byte)buffer[offset + 1];
        ByteField2 = (byte)buffer[offset + 2];
        ByteField3 = (byte)buffer[offset + 3];
        ByteField4 = (byte)buffer[offset + 4];
        ByteField5 = (byte)buffer[offset + 5];
        ByteField6 = (byte)buffer[offset + 6];
        ByteField7 = (byte)buffer[offset + 7];
    }

    public void output(byte[] buf, uint ofs)
    {
        buf[ofs] = ByteField0;
        buf[ofs + 1] = ByteField1;
        buf[ofs + 2] = ByteField2;
        buf[ofs + 3] = ByteField3;
        buf[ofs + 4] = ByteField4;
        buf[ofs + 5] = ByteField5;
        buf[ofs + 6] = ByteField6;
        buf[ofs + 7] = ByteField7;
    }
}

public class MrsGen
{
    public delegate bool WriteRecordDelegate(IntPtr connection, ushort options, ushort payload_type, byte[] payload, uint payload_len);

    /// <summary>
    /// The byte at ofs is the least significant, for example bytes 01 00 00 00 00 00 00 00 give 1.
    /// </summary>
    public static ulong get_u64(byte[] buf, uint ofs)
    {
        return (ulong)buf[ofs] +
               ((ulong)buf[ofs + 1] << 8) +
               ((ulong)buf[ofs + 2] << 16) +
               ((ulong)buf[ofs + 3] << 24) +
               ((ulong)buf[ofs + 4] << 32) +
               ((ulong)buf[ofs + 5] << 40) +
               ((ulong)buf[ofs + 6] << 48) +
               ((ulong)buf[ofs + 7] << 56);
    }

    /// <summary>
    /// Little-endian: bytes 01 02 00 00 give 0x0201, which is 513.
    /// </summary>
    public static uint get_u32(byte[] buf, uint ofs)
    {
        return (uint)buf[ofs] +
                (uint)((uint)buf[ofs + 1] << 8) +
                (uint)((uint)buf[ofs + 2] << 16) +
                (uint)((uint)buf[ofs + 3] << 24);
    }

    public static ushort get_u16(byte[] buf, uint ofs)
    {
        return (ushort)((ushort)buf[ofs] + (ushort)((ushort)buf[ofs + 1] << 8));
    }

    public static byte get_u8(byte[] buf, uint ofs)
    {
        return (byte)buf[ofs];
    }

    /// <summary>
    /// The cast keeps the 64 bits unchanged, so a top bit of 1 yields a negative value.
    /// </summary>
    public static long get_i64(byte[] buf, uint ofs)
    {
        return (long)MrsGen.get_u64(buf, ofs);
    }

    public static int get_i32(byte[] buf, uint ofs)
    {
        return (int)MrsGen.get_u32(buf, ofs);
    }

    public static short get_i16(byte[] buf, uint ofs)
    {
        // Bytes FF FF read as 0xFFFF, which this cast turns into -1.
        return (short)MrsGen.get_u16(buf, ofs);
    }

    public static sbyte get_i8(byte[] buf, uint ofs)
    {
        return (sbyte)MrsGen.get_u8(buf, ofs);
    }

    /// <summary>
    /// Decoded through the overlay struct, so it uses native byte order, unlike the shifted integer
    /// readers.
    /// </summary>
    public static double get_f64(byte[] buf, uint ofs)
    {
        return new DoubleField(buf, ofs).DoubleValue;
    }

    public static float get_f32(byte[] buf, uint ofs)
    {
        return new FloatField(buf, ofs).FloatValue;
    }

    public static bool get_bool(byte[] buf, uint ofs)
    {
        // Any nonzero byte gives true; only 0 gives false.
        return Convert.ToBoolean((byte)buf[ofs]);
    }

    /// <summary>
    /// Writes the lowest byte first, the mirror of get_u64, so values written here read back
    /// unchanged.
    /// </summary>
    public static void set_u64(byte[] buf, uint ofs, ulong v)
    {
        buf[ofs] = (byte)(v & 0xFF);
        buf[ofs + 1] = (byte)((v >> 8) & 0xFF);
        buf[ofs + 2] = (byte)((v >> 16) & 0xFF);
        buf[ofs + 3] = (byte)((v >> 24) & 0xFF);
        buf[ofs + 4] = (byte)((v >> 32) & 0xFF);
        buf[ofs + 5] = (byte)((v >> 40) & 0xFF);
        buf[ofs + 6] = (byte)((v >> 48) & 0xFF);
        buf[ofs + 7] = (byte)((v >> 56) & 0xFF);
    }

    public static void set_u32(byte[] buf, uint ofs, uint v)
    {
        buf[ofs] = (byte)(v & 0xFF);
        buf[ofs + 1] = (byte)((v >> 8) & 0xFF);
        buf[ofs + 2] = (byte)((v >> 16) & 0xFF);
        buf[ofs + 3] = (byte)((v >> 24) & 0xFF);
    }

    public static void set_u16(byte[] buf, uint ofs, ushort v)
    {
        buf[ofs] = (byte)(v & 0xFF);
        buf[ofs + 1] = (byte)((v >> 8) & 0xFF);
    }

    public static void set_u8(byte[] buf, uint ofs, byte v)
    {
        buf[ofs] = v;
    }

    /// <summary>
    /// Writes the two's-complement bits, so get_i64 restores the same signed value.
    /// </summary>
    public static void set_i64(byte[] buf, uint ofs, long v)
    {
        MrsGen.set_u64(buf, ofs, (ulong)v);
    }

    public static void set_i32(byte[] buf, uint ofs, int v)
    {
        MrsGen.set_u32(buf, ofs, (uint)v);
    }

    public static void set_i16(byte[] buf, uint ofs, short v)
    {
        MrsGen.set_u16(buf, ofs, (ushort)v);
    }

    public static void set_i8(byte[] buf, uint ofs, sbyte v)
    {
        MrsGen.set_u8(buf, ofs, (byte)v);
    }

    public static void set_f64(byte[] buf, uint ofs, double v)
    {
        new DoubleField(v).output(buf, ofs);
    }

    public static void set_f32(byte[] buf, uint ofs, float v)
    {
        new FloatField(v).output(buf, ofs);
    }

    public static void set_bool(byte[] buf, uint ofs, bool b)
    {
        // Stores exactly 1 for true and 0 for false.
        buf[ofs] = (byte)(Convert.ToByte(b));
    }

    /// <summary>
    /// A shared encoder created without a byte-order mark, so only the string's own bytes are
    /// written or read.
    /// </summary>
    public static readonly UTF8Encoding UTF8 = new System.Text.UTF8Encoding(false);
    /// <summary>
    /// avail is the number of bytes readable from ofs. It must cover the 4-byte length plus the
    /// text, otherwise s becomes "" and 0 is returned.
    /// </summary>
    public static uint get_str(byte[] inbuf, uint ofs, ref string s, uint avail)
    {
        uint consumed = 0;
        string ret;

        if (4 > avail)
        {
            s = "";
            return 0;
        }

        uint len = get_u32(inbuf, ofs);

        if (4 + len > avail)
        {
            s = "";
            return 0;
        }

        // For "abc" the length is 3, so 7 bytes are consumed and the text is read from ofs+4. An
        // empty string still consumes 4, so a return of 0 always means too little data.
        consumed = 4 + len;
        ret = UTF8.GetString(inbuf, (int)ofs + 4, (int)len);

        s = ret;
        return consumed;
    }

    public static uint set_str(byte[] buf, uint ofs, string s, uint bufleft)
    {
        int len;

        if (bufleft < 4)
        {
            return 0;
        }

        // This counts encoded bytes, not characters: "é" is one char but two bytes, and the byte
        // count is what must fit in bufleft.
        len = UTF8.GetByteCount(s);
        if (bufleft < (4 + len))
        {
            return 0;
        }

        // Nothing is written unless prefix and text both fit. The length goes at ofs, the bytes
        // start at ofs+4, and len+4 is returned.
        MrsGen.set_u32(buf, ofs, (uint)len);
        UTF8.GetBytes(s, 0, s.Length, buf, (int)ofs + 4);

        return (uint)(len + 4);
    }
}
