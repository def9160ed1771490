/*
 * Binds the native library's Encrypt and Decrypt through P/Invoke, hands them to
 * NativeCryptFunctions in the constructor and removes them in Dispose, so each test starts with
 * fresh static entry points. Output is checked against .NET's Aes, whose defaults are CBC mode
 * with PKCS7 padding. The NativeCrypt collection keeps these tests from running in parallel on
 * that shared static state.
 */
using System;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using Caldatra.VroidSdk.Crypt;
using Xunit;

namespace Delta.Tests.P002
{
    /// <summary>NativeCryptFunctions over the native crypt library, given its entry points as the platform plugin gives them.</summary>
    [Collection("NativeCrypt")]
    public class NativeCryptTests : IDisposable
    {
        [DllImport("VroidSdkCrypt", EntryPoint = "Encrypt")]
        static extern int Encrypt(IntPtr dst, int dstSizeInBytes, IntPtr src, int srcSizeInBytes,
            IntPtr key, int keySizeInBytes, IntPtr iv, int ivSizeInBytes);

        [DllImport("VroidSdkCrypt", EntryPoint = "Decrypt")]
        static extern int Decrypt(IntPtr dst, int dstSizeInBytes, out int pDstWrittenSizeInBytes,
            IntPtr src, int srcSizeInBytes, IntPtr key, int keySizeInBytes, IntPtr iv, int ivSizeInBytes);

        /// <summary>
        /// 32 ASCII bytes make an AES-256 key; the IV is one 16-byte block.
        /// </summary>
        static readonly byte[] Key = Encoding.ASCII.GetBytes("0123456789abcdef0123456789abcdef");
        static readonly byte[] Iv = Encoding.ASCII.GetBytes("fedcba9876543210");

        public NativeCryptTests()
        {
            NativeCryptFunctions.Initialize(new NativeCryptFunctions.Delegates { Encrypt = Encrypt, Decrypt = Decrypt });
        }

        public void Dispose() => NativeCryptFunctions.Dispose();

        [Theory]
        [InlineData(0)]
        [InlineData(16)]
        [InlineData(1000)]
        public void RoundTrip_IsAesCbcWithPkcs7(int length)
        {
            // Random is seeded with the length, so the data repeats from run to run. With PKCS7
            // padding, empty input encrypts to 16 bytes, 16 bytes to 32, and 1000 bytes to 1008.
            var data = new byte[length];
            new Random(length).NextBytes(data);

            var encrypted = NativeCryptFunctions.Encrypt(data, Key, Iv);

            using (var aes = Aes.Create())
            using (var decryptor = aes.CreateDecryptor(Key, Iv))
            {
                Assert.Equal(data, decryptor.TransformFinalBlock(encrypted, 0, encrypted.Length));
            }
            Assert.Equal(data, NativeCryptFunctions.Decrypt(encrypted, Key, Iv));
        }

        [Fact]
        public void LibraryErrors_AreCryptographicExceptions()
        {
            var encrypted = NativeCryptFunctions.Encrypt(new byte[20], Key, Iv);

            // A 5-byte key is not a valid AES key size.
            Assert.Throws<CryptographicException>(() => NativeCryptFunctions.Encrypt(new byte[20], new byte[5], Iv));
            Assert.Throws<CryptographicException>(() => NativeCryptFunctions.Decrypt(encrypted, Encoding.ASCII.GetBytes("another key 0123"), Iv));
            // 15 bytes is not a whole number of 16-byte blocks.
            Assert.Throws<CryptographicException>(() => NativeCryptFunctions.Decrypt(new byte[15], Key, Iv));
        }

        [Fact]
        public void WithoutEntryPoints_Throws()
        {
            NativeCryptFunctions.Dispose();

            Assert.Throws<InvalidOperationException>(() => NativeCryptFunctions.Encrypt(new byte[1], Key, Iv));
        }
    }
}
