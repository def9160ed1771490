/*
 * Writes a DateTime as type code 20 followed by the Int64 encoding of DateTime.ToBinary, which
 * also keeps the Kind. It reads the value back with FromBinary. Deserialize rejects any other
 * leading byte.
 */
using System;

namespace MrsFoundationLibrary.Serialize
{
    internal class MrsDateTimeFactory : IMrsBinaryFactory<DateTime>
    {
        public static readonly MrsDateTimeFactory Factory = new MrsDateTimeFactory();

        public int Serialize(IMrsTypeProvider provider, ref byte[] buffer, int offset, DateTime value)
        {
            long tmp = value.ToBinary();

            MrsBufferCheck.CheckWriteBuffer(ref buffer, offset, 1);
            buffer[offset] = 20;

            // The +1 counts the code byte; for example, ToBinary of 0 encodes as the single zero
            // byte, so the total is 2.
            return MrsInt64Factory.Factory.Serialize(provider, ref buffer, offset + 1, tmp) + 1;
        }

        public DateTime Deserialize(IMrsTypeProvider provider, byte[] buffer, int offset, out int size)
        {
            if (buffer[offset] != 20)
            {
                throw new InvalidOperationException(string.Format("Error: miss match type code({0})", buffer[offset]));
            }

            long tmp = MrsInt64Factory.Factory.Deserialize(provider, buffer, offset + 1, out size);

            // The Int64 reader's size starts after the code byte, so one is added to cover it.
            size = size + 1;

            return DateTime.FromBinary(tmp);
        }
    }
}
