/*
 * Encodes float and double as a type code, a length byte, and the raw IEEE 754 bytes, with a
 * one-byte form for zero. A float becomes 13, 4 and four bytes, and a double becomes 14, 8 and
 * eight bytes. Zero becomes code 75 for float or 76 for double. Deserialize accepts only its long
 * code or its zero code and throws on anything else. The byte order of the value bytes is chosen
 * from the host's endianness.
 */
using System;

namespace MrsFoundationLibrary.Serialize
{

    internal class MrsSingleFactory : IMrsBinaryFactory<Single>
    {
        public static readonly MrsSingleFactory Factory = new MrsSingleFactory();

        public int Serialize(IMrsTypeProvider provider, ref byte[] buffer, int offset, Single value)
        {
            // -0f also compares equal to 0, so it is written as code 75 and reads back as +0; NaN
            // compares unequal and takes the long form.
            if (value == 0)
            {
                MrsBufferCheck.CheckWriteBuffer(ref buffer, offset, 1);

                buffer[offset] = 75;

                return 1;
            }

            // Six bytes: the code, the length byte and the four value bytes.
            MrsBufferCheck.CheckWriteBuffer(ref buffer, offset, 6);

            buffer[offset] = 13;
            buffer[offset + 1] = 0x4;

            FloatField tmp = new FloatField(value);

            // The two branches write the fields in opposite orders depending on host byte order,
            // so the buffer layout does not depend on the machine that wrote it.
            if (BitConverter.IsLittleEndian)
            {
                buffer[offset + 2] = tmp.ByteField3;
                buffer[offset + 3] = tmp.ByteField2;
                buffer[offset + 4] = tmp.ByteField1;
                buffer[offset + 5] = tmp.ByteField0;
            }
            else
            {
                buffer[offset + 2] = tmp.ByteField0;
                buffer[offset + 3] = tmp.ByteField1;
                buffer[offset + 4] = tmp.ByteField2;
                buffer[offset + 5] = tmp.ByteField3;
            }

            return 6;
        }

        public Single Deserialize(IMrsTypeProvider provider, byte[] buffer, int offset, out int size)
        {
            if (buffer[offset] != 13
                && buffer[offset] != 75)
            {
                throw new InvalidOperationException(string.Format("Error: miss match type code({0})", buffer[offset]));
            }

            if (buffer[offset] == 75)
            {
                size = 1;

                return 0f;
            }

            // The length byte at offset + 1 is not checked, and the size from the constructor is
            // replaced by the fixed total.
            FloatField tmp = new FloatField(buffer, offset + 2, out size);

            size = 6;

            return tmp.FloatValue;
        }
    }

    internal class MrsDoubleFactory : IMrsBinaryFactory<Double>
    {
        public static readonly MrsDoubleFactory Factory = new MrsDoubleFactory();

        public int Serialize(IMrsTypeProvider provider, ref byte[] buffer, int offset, Double value)
        {
            // -0d is written as code 76 in the same way and reads back as +0.
            if (value == 0)
            {
                MrsBufferCheck.CheckWriteBuffer(ref buffer, offset, 1);

                buffer[offset] = 76;

                return 1;
            }

            // Ten bytes: the code, the length byte and the eight value bytes.
            MrsBufferCheck.CheckWriteBuffer(ref buffer, offset, 10);

            buffer[offset] = 14;
            buffer[offset + 1] = 0x8;

            DoubleField tmp = new DoubleField(value);

            if (BitConverter.IsLittleEndian)
            {
                buffer[offset + 2] = tmp.ByteField7;
                buffer[offset + 3] = tmp.ByteField6;
                buffer[offset + 4] = tmp.ByteField5;
                buffer[offset + 5] = tmp.ByteField4;
                buffer[offset + 6] = tmp.ByteField3;
                buffer[offset + 7] = tmp.ByteField2;
                buffer[offset + 8] = tmp.ByteField1;
                buffer[offset + 9] = tmp.ByteField0;
            }
            else
            {
                buffer[offset + 2] = tmp.ByteField0;
                buffer[offset + 3] = tmp.ByteField1;
                buffer[offset + 4] = tmp.ByteField2;
                buffer[offset + 5] = tmp.ByteField3;
                buffer[offset + 6] = tmp.ByteField4;
                buffer[offset + 7] = tmp.ByteField5;
                buffer[offset + 8] = tmp.ByteField6;
                buffer[offset + 9] = tmp.ByteField7;
            }
            return 10;
        }

        public Double Deserialize(IMrsTypeProvider provider, byte[] buffer, int offset, out int size)
        {
            if (buffer[offset] != 14
                && buffer[offset] != 76)
            {
                throw new InvalidOperationException(string.Format("Error: miss match type code({0})", buffer[offset]));
            }

            if (buffer[offset] == 76)
            {
                size = 1;

                return 0d;
            }

            // As with float, the length byte is skipped and size is set to the fixed 10.
            DoubleField tmp = new DoubleField(buffer, offset + 2, out size);

            size = 10;

            return tmp.DoubleValue;
        }
    }
}
