/*
 * Makes room in a buffer before a factory writes into it, and reads or writes the single type-code
 * byte at the head of an encoded value. Growth goes through MrsInternalBuffer, so after a check
 * the caller's buffer reference may point at that shared buffer instead of the array it passed in.
 */
using System;

namespace MrsFoundationLibrary.Serialize
{
    internal static class MrsBufferCheck
    {
        public static void CheckWriteBuffer(ref byte[] buffer, int offset, int write_size)
        {
            // The length the write needs: offset 10 with write_size 4 needs 14 bytes.
            int write_last = offset + write_size;
            if (buffer == null)
            {
                // A null buffer reuses the shared internal buffer when it is already long enough;
                // otherwise the shared buffer is replaced by a resized one.
                if (MrsInternalBuffer.GetBuffer() != null && MrsInternalBuffer.GetBuffer().Length >= write_last)
                {
                    buffer = MrsInternalBuffer.GetBuffer();
                    return;
                }
                else
                {
                    MrsInternalBuffer.SetBuffer(MrsInternalBuffer.Resize(write_last));
                    buffer = MrsInternalBuffer.GetBuffer();
                    return;
                }
            }

            if (write_last > buffer.Length)
            {
                // expand internal buffer length for current value size
                var new_buffer = MrsInternalBuffer.Resize(write_last);
                // Only the bytes before offset are carried over, since everything from offset on
                // is about to be written.
                System.Buffer.BlockCopy(buffer, 0, new_buffer, 0, offset);
                MrsInternalBuffer.SetBuffer(new_buffer);
                buffer = MrsInternalBuffer.GetBuffer();
            }
        }
    }

    public static class MrsFactoryHelper
    {
        public static int SetTypeHeaderInfo(ref byte[] buffer, int offset, byte code)
        {
            MrsBufferCheck.CheckWriteBuffer(ref buffer, offset, 1);
            buffer[offset] = code;
            return 1; // uint8_size
        }

        /// <summary>
        /// No check is made on the byte; the caller decides whether the code is valid.
        /// </summary>
        public static byte GetTypeHeaderInfo(byte[] buffer, int offset, out int read_size)
        {
            read_size = 1; // uint8_size
            return buffer[offset];
        }
    }
}
