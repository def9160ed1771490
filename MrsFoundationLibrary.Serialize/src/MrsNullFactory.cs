/*
 * Writes and reads the one-byte marker, value 1, that the array factories emit in place of a null
 * array.
 */
using System;

namespace MrsFoundationLibrary.Serialize
{
    public sealed class MrsNullFactory : IMrsBinaryFactory, IMrsBinaryFactory<Null>
    {
        public static readonly MrsNullFactory Factory = new MrsNullFactory();

        public int Serialize(IMrsTypeProvider provider, ref byte[] buffer, int offset, Null value)
        {
            MrsBufferCheck.CheckWriteBuffer(ref buffer, offset, 1);
            buffer[offset] = 1;
            return 1;
        }

        public Null Deserialize(IMrsTypeProvider provider, byte[] buffer, int offset, out int size)
        {
            // Any byte other than 1 throws, so a non-null value here fails instead of being
            // consumed.
            if (buffer[offset] != 1)
            {
                throw new InvalidOperationException(string.Format("Error: miss match type code({0})", buffer[offset]));
            }
            size = 1;
            return Null.Self;
        }
    }
}
