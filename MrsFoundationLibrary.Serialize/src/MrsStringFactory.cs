using System;
using System.Text;

namespace MrsFoundationLibrary.Serialize
{
    /// <summary>
    /// A string is its UTF-8 bytes behind code 0x11, 0x12 or 0x13 and a one-, two- or four-byte
    /// length; the empty string is code 77 alone and null the null marker.
    /// </summary>
    internal sealed class MrsStringFactory : IMrsBinaryFactory, IMrsBinaryFactory<string>
    {
        public static readonly MrsStringFactory Factory = new MrsStringFactory();

        public int Serialize(IMrsTypeProvider provider, ref byte[] buffer, int offset, string value)
        {
            if (value == null)
            {
                return MrsNullFactory.Factory.Serialize(provider, ref buffer, offset, Null.Self);
            }

            if (value.Length == 0)
            {
                MrsBufferCheck.CheckWriteBuffer(ref buffer, offset, 1);
                buffer[offset] = 77;
                return 1;
            }

            int length = Encoding.UTF8.GetByteCount(value);
            int head = MrsArrayFactoryHelper.SetLengthHeaderInfo(ref buffer, offset, 0x11, (uint)length);
            MrsBufferCheck.CheckWriteBuffer(ref buffer, offset + head, length);
            Encoding.UTF8.GetBytes(value, 0, value.Length, buffer, offset + head);
            return head + length;
        }

        public string Deserialize(IMrsTypeProvider provider, byte[] buffer, int offset, out int size)
        {
            if (Null.IsNullType(buffer, offset))
            {
                size = 1;
                return null;
            }

            if (buffer[offset] == 77)
            {
                size = 1;
                return string.Empty;
            }

            // Any code other than 0x11 to 0x13 throws the mismatch error here.
            uint length = MrsArrayFactoryHelper.GetLengthHeaderInfo(buffer, offset, 0x11, out size);
            if ((long)length > (long)buffer.Length - offset - size)
            {
                throw new InvalidOperationException(string.Format("Error: string length({0}) exceeds remaining buffer", length));
            }

            string value = Encoding.UTF8.GetString(buffer, offset + size, (int)length);
            size += (int)length;
            return value;
        }
    }
}
