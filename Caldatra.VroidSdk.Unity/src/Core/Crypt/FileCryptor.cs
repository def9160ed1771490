/*
 * Stores byte arrays as encrypted files and reads them back. Save draws a random salt and IV,
 * derives an AES key and an HMAC key from the password and salt, encrypts, and writes salt, IV,
 * MAC and ciphertext; Load splits that layout, derives the keys again from the stored salt, checks
 * the MAC and only then decrypts. The password is generated once in the constructor and used for
 * every file.
 */
using System.IO;
using System.Security.Cryptography;
using Caldatra.VroidSdk.IO;

namespace Caldatra.VroidSdk.Crypt
{
    /// <summary>
    /// Keeps files encrypted with AES-256-CBC. A file is salt(16) | iv(16) | HMAC-SHA256(32) |
    /// ciphertext; the salt gives each file its own keys and the HMAC makes a wrong password fail
    /// with CryptographicException instead of yielding garbage.
    /// </summary>
    public class FileCryptor : IFileReadWrite
    {
        private const int SaltSize = 16;
        private const int IvSize = 16;
        private const int MacSize = 32;
        /// <summary>
        /// PBKDF2 rounds; Load and Save use the same value, and changing it changes the derived
        /// keys, so existing files would fail the MAC check.
        /// </summary>
        private const int Iterations = 10000;

        private readonly byte[] _password;

        public FileCryptor(PasswordGenerator passwordGenerator)
        {
            _password = passwordGenerator.Generate();
        }

        public byte[] Load(string filePath)
        {
            var file = File.ReadAllBytes(filePath);
            // The header alone is 64 bytes (16 + 16 + 32); anything shorter cannot hold it.
            if (file.Length < SaltSize + IvSize + MacSize)
            {
                throw new CryptographicException("The file is too short to be an encrypted file: " + filePath);
            }

            var salt = Slice(file, 0, SaltSize);
            var iv = Slice(file, SaltSize, IvSize);
            var mac = Slice(file, SaltSize + IvSize, MacSize);
            // For example a 112-byte file gives salt bytes 0–15, IV 16–31, MAC 32–63 and 48 bytes
            // of ciphertext from offset 64.
            var cipher = Slice(file, SaltSize + IvSize + MacSize, file.Length - SaltSize - IvSize - MacSize);

            DeriveKeys(salt, out var key, out var macKey);
            // The MAC is checked before decryption, so a wrong password or altered bytes throw
            // here rather than during padding removal.
            if (!FixedTimeEquals(mac, ComputeMac(macKey, iv, cipher)))
            {
                throw new CryptographicException("The file was not encrypted with this password: " + filePath);
            }

            using (var aes = CreateAes(key, iv))
            using (var decryptor = aes.CreateDecryptor())
            {
                return decryptor.TransformFinalBlock(cipher, 0, cipher.Length);
            }
        }

        public bool IsFileExist(string filePath)
        {
            return File.Exists(filePath);
        }

        public void Save(string filePath, byte[] data)
        {
            // A fresh salt and IV on every save give each file its own keys, so saving the same
            // data twice writes different bytes.
            var salt = new byte[SaltSize];
            var iv = new byte[IvSize];
            using (var random = RandomNumberGenerator.Create())
            {
                random.GetBytes(salt);
                random.GetBytes(iv);
            }

            DeriveKeys(salt, out var key, out var macKey);
            byte[] cipher;
            using (var aes = CreateAes(key, iv))
            using (var encryptor = aes.CreateEncryptor())
            {
                cipher = encryptor.TransformFinalBlock(data, 0, data.Length);
            }

            var directory = Path.GetDirectoryName(filePath);
            if (!string.IsNullOrEmpty(directory))
            {
                Directory.CreateDirectory(directory);
            }

            // FileMode.Create truncates an existing file, so a save replaces the old contents.
            using (var stream = new FileStream(filePath, FileMode.Create, FileAccess.Write))
            {
                stream.Write(salt, 0, salt.Length);
                stream.Write(iv, 0, iv.Length);
                var mac = ComputeMac(macKey, iv, cipher);
                stream.Write(mac, 0, mac.Length);
                stream.Write(cipher, 0, cipher.Length);
            }
        }

        private void DeriveKeys(byte[] salt, out byte[] key, out byte[] macKey)
        {
            using (var derive = new Rfc2898DeriveBytes(_password, salt, Iterations))
            {
                key = derive.GetBytes(32);
                // One PBKDF2 stream yields 64 bytes: the first 32 are the AES-256 key and the next
                // 32 the HMAC key; Load and Save both rely on this order.
                macKey = derive.GetBytes(32);
            }
        }

        private static byte[] ComputeMac(byte[] macKey, byte[] iv, byte[] cipher)
        {
            using (var hmac = new HMACSHA256(macKey))
            {
                // The MAC covers the IV followed by the ciphertext; the salt is not included.
                hmac.TransformBlock(iv, 0, iv.Length, null, 0);
                hmac.TransformFinalBlock(cipher, 0, cipher.Length);
                return hmac.Hash;
            }
        }

        private static Aes CreateAes(byte[] key, byte[] iv)
        {
            var aes = Aes.Create();
            aes.Mode = CipherMode.CBC;
            aes.Padding = PaddingMode.PKCS7;
            aes.Key = key;
            aes.IV = iv;
            return aes;
        }

        private static byte[] Slice(byte[] source, int offset, int count)
        {
            var result = new byte[count];
            System.Buffer.BlockCopy(source, offset, result, 0, count);
            return result;
        }

        private static bool FixedTimeEquals(byte[] a, byte[] b)
        {
            // Starting from the XOR of the lengths makes arrays of different length unequal; the
            // loop visits every common byte without an early exit.
            var diff = a.Length ^ b.Length;
            for (var i = 0; i < a.Length && i < b.Length; i++)
            {
                diff |= a[i] ^ b[i];
            }
            return diff == 0;
        }
    }
}
