using System;
using System.Runtime.InteropServices;
using System.Security.Cryptography;

namespace Caldatra.VroidSdk.Crypt
{
    /// <summary>
    /// AES-CBC with PKCS#7 padding done by a platform's native crypt library. The platform plugin
    /// hands over the library's entry points through Initialize; until then, and after Dispose,
    /// Encrypt and Decrypt throw InvalidOperationException.
    /// </summary>
    public static class NativeCryptFunctions
    {
        /// <summary>
        /// Returns the bytes written, -1 for a bad key or IV size, -2 when dst is too small.
        /// </summary>
        public delegate int EncryptFunction(IntPtr dst, int dstSizeInBytes, IntPtr src, int srcSizeInBytes,
            IntPtr key, int keySizeInBytes, IntPtr iv, int ivSizeInBytes);

        /// <summary>
        /// Returns 0 with the bytes written in pDstWrittenSizeInBytes, -1 for a bad key or IV size,
        /// -2 when dst is too small, -3 when src is not whole blocks or its padding is wrong.
        /// </summary>
        public delegate int DecryptFunction(IntPtr dst, int dstSizeInBytes, out int pDstWrittenSizeInBytes,
            IntPtr src, int srcSizeInBytes, IntPtr key, int keySizeInBytes, IntPtr iv, int ivSizeInBytes);

        public sealed class Delegates
        {
            public EncryptFunction Encrypt;
            public DecryptFunction Decrypt;
        }

        private const int BlockSize = 16;

        private static Delegates s_delegates;

        public static void Initialize(Delegates delegates)
        {
            s_delegates = delegates;
        }

        public static void Dispose()
        {
            s_delegates = null;
        }

        public static byte[] Encrypt(byte[] data, byte[] key, byte[] iv)
        {
            var encrypt = Functions().Encrypt;
            // PKCS#7 always adds 1 to 16 bytes.
            var dst = new byte[(data.Length / BlockSize + 1) * BlockSize];
            var result = Call(dst, data, key, iv, (d, s, k, v) =>
                encrypt(d, dst.Length, s, data.Length, k, key.Length, v, iv.Length));
            if (result < 0)
            {
                throw new CryptographicException($"Native Encrypt failed: {result}");
            }

            return Take(dst, result);
        }

        public static byte[] Decrypt(byte[] data, byte[] key, byte[] iv)
        {
            var decrypt = Functions().Decrypt;
            var dst = new byte[data.Length];
            var written = 0;
            var result = Call(dst, data, key, iv, (d, s, k, v) =>
                decrypt(d, dst.Length, out written, s, data.Length, k, key.Length, v, iv.Length));
            if (result != 0)
            {
                throw new CryptographicException($"Native Decrypt failed: {result}");
            }

            return Take(dst, written);
        }

        private static Delegates Functions()
        {
            var delegates = s_delegates;
            if (delegates == null)
            {
                throw new InvalidOperationException("NativeCryptFunctions is not initialized.");
            }

            return delegates;
        }

        private static int Call(byte[] dst, byte[] src, byte[] key, byte[] iv, Func<IntPtr, IntPtr, IntPtr, IntPtr, int> call)
        {
            var handles = new[]
            {
                GCHandle.Alloc(dst, GCHandleType.Pinned), GCHandle.Alloc(src, GCHandleType.Pinned),
                GCHandle.Alloc(key, GCHandleType.Pinned), GCHandle.Alloc(iv, GCHandleType.Pinned)
            };
            try
            {
                return call(handles[0].AddrOfPinnedObject(), handles[1].AddrOfPinnedObject(),
                    handles[2].AddrOfPinnedObject(), handles[3].AddrOfPinnedObject());
            }
            finally
            {
                foreach (var handle in handles)
                {
                    handle.Free();
                }
            }
        }

        private static byte[] Take(byte[] source, int count)
        {
            var result = new byte[count];
            Buffer.BlockCopy(source, 0, result, 0, count);
            return result;
        }
    }
}
