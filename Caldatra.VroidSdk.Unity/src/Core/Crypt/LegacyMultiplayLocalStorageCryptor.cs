/*
 * Encrypts and decrypts whole files with one AES-128 key and IV, derived once in the constructor
 * from the generated password and a fixed salt; a file holds only the ciphertext, with no salt, IV
 * or MAC.
 */
using System.IO;
using System.Security.Cryptography;
using System.Text;
using Caldatra.VroidSdk.IO;

namespace Caldatra.VroidSdk.Crypt
{
    /// <summary>
    /// Reads and writes the older multiplay local-storage files: AES-128-CBC with key and IV both
    /// derived from the password under a fixed salt, so a file is the bare ciphertext.
    /// </summary>
    public class LegacyMultiplayLocalStorageCryptor : IFileReadWrite
    {
        private static readonly byte[] s_salt = Encoding.UTF8.GetBytes("multiplay_local_storage");
        /// <summary>
        /// The salt and this count together fix the key and IV; changing either makes files written
        /// before unreadable.
        /// </summary>
        private const int Iterations = 1000;

        private readonly byte[] _key;
        private readonly byte[] _iv;

        public LegacyMultiplayLocalStorageCryptor(PasswordGenerator passwordGenerator)
        {
            using (var derive = new Rfc2898DeriveBytes(passwordGenerator.Generate(), s_salt, Iterations))
            {
                _key = derive.GetBytes(16);
                // Key and IV come from one PBKDF2 stream, the first 16 bytes and then the next 16,
                // so every file uses both and equal plaintexts give equal files.
                _iv = derive.GetBytes(16);
            }
        }

        public byte[] Load(string filePath)
        {
            var cipher = File.ReadAllBytes(filePath);
            using (var aes = CreateAes())
            using (var decryptor = aes.CreateDecryptor())
            {
                // With no MAC, a wrong key shows up only as a padding CryptographicException or as
                // wrong bytes.
                return decryptor.TransformFinalBlock(cipher, 0, cipher.Length);
            }
        }

        public bool IsFileExist(string filePath)
        {
            return File.Exists(filePath);
        }

        public void Save(string filePath, byte[] data)
        {
            byte[] cipher;
            using (var aes = CreateAes())
            using (var encryptor = aes.CreateEncryptor())
            {
                cipher = encryptor.TransformFinalBlock(data, 0, data.Length);
            }

            var directory = Path.GetDirectoryName(filePath);
            if (!string.IsNullOrEmpty(directory))
            {
                Directory.CreateDirectory(directory);
            }
            File.WriteAllBytes(filePath, cipher);
        }

        private Aes CreateAes()
        {
            var aes = Aes.Create();
            aes.Mode = CipherMode.CBC;
            aes.Padding = PaddingMode.PKCS7;
            aes.Key = _key;
            aes.IV = _iv;
            return aes;
        }
    }
}
