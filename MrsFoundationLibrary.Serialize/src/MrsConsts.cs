/*
 * Lets 32-bit and 64-bit floating-point values be handled as their raw bytes by overlaying a float
 * or double on single-byte fields at the same memory offsets. The value constructors wrap a number
 * so its bytes can be read out one by one. The buffer constructors do the reverse: they place
 * bytes from a buffer into the overlaid fields and report how many bytes they used. On either host
 * byte order, the buffer's first byte ends up as the value's most significant byte.
 */
using System;
using System.Runtime.InteropServices;

namespace MrsFoundationLibrary.Serialize
{
    /// <summary>
    /// Every byte field shares storage with FloatValue, so ByteField0 is the lowest-addressed byte
    /// of the float in host memory.
    /// </summary>
    [StructLayout(LayoutKind.Explicit)]
    internal struct FloatField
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
            // Assigning a zeroed instance first counts as assigning every field, so the
            // constructor may then set only the overlaid ones it needs.
            this = new FloatField();
            this.FloatValue = value;
        }

        public FloatField(byte[] buffer, int offset, out int read_size)
        {
            this = new FloatField();
            // Both branches read four buffer bytes stored most significant first; a little-endian
            // host reverses them, so buffer bytes 3F 80 00 00 become ByteField0..3 = 00 00 80 3F.
            if (!BitConverter.IsLittleEndian)
            {
                this.ByteField0 = buffer[offset + 0];
                this.ByteField1 = buffer[offset + 1];
                this.ByteField2 = buffer[offset + 2];
                this.ByteField3 = buffer[offset + 3];
            }
            else
            {
                // DotNet convert to little endian automatically.
                this.ByteField3 = buffer[offset + 0];
                this.ByteField2 = buffer[offset + 1];
                this.ByteField1 = buffer[offset + 2];
                this.ByteField0 = buffer[offset + 3];
            }
            // Always 4; the caller adds it to its offset to reach the next value, and offset + 3
            // must lie inside buffer or indexing throws.
            read_size = 4;
        }
    }

    /// <summary>
    /// Overlays a double on eight byte fields, with ByteField0 at the lowest address of
    /// DoubleValue.
    /// </summary>
    [StructLayout(LayoutKind.Explicit)]
    internal struct DoubleField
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
            this = new DoubleField();
            this.DoubleValue = value;
        }

        public DoubleField(byte[] buffer, int offset, out int read_size)
        {
            this = new DoubleField();
            // As in FloatField, the buffer holds the most significant byte first, so on a
            // little-endian host buffer[offset + 7] lands in the lowest-addressed byte.
            if (BitConverter.IsLittleEndian)
            {
                // DotNet convert to little endian automatically.
                this.ByteField0 = buffer[offset + 7];
                this.ByteField1 = buffer[offset + 6];
                this.ByteField2 = buffer[offset + 5];
                this.ByteField3 = buffer[offset + 4];
                this.ByteField4 = buffer[offset + 3];
                this.ByteField5 = buffer[offset + 2];
                this.ByteField6 = buffer[offset + 1];
                this.ByteField7 = buffer[offset + 0];
            }
            else
            {
                this.ByteField0 = buffer[offset + 0];
                this.ByteField1 = buffer[offset + 1];
                this.ByteField2 = buffer[offset + 2];
                this.ByteField3 = buffer[offset + 3];
                this.ByteField4 = buffer[offset + 4];
                this.ByteField5 = buffer[offset + 5];
                this.ByteField6 = buffer[offset + 6];
                this.ByteField7 = buffer[offset + 7];
            }
            // Always 8 bytes consumed, so offset + 7 must lie inside buffer.
            read_size = 8;
        }
    }
}
