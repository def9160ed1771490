/*
 * Encrypts text to Base64 and back with AES (CBC, PKCS7) under one fixed key and IV. Encrypt and
 * Decrypt each get a fresh Aes from Create, so text decrypts only with the same constants that
 * encrypted it.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace Delta.Utility
{
    /// <summary>
    /// 保存するテキストの AES(CBC・PKCS7)での暗号化と復号。暗号文は Base64 の文字列
    /// </summary>
    public static class AesManager
    {
        // Placeholders, not secrets: a build sets its own key (32 bytes) and IV (16 bytes).
        private const string Key = "PLACEHOLDER_AES_KEY_000000000000";
        private const string IV = "PLACEHOLDER_IV00";

        /// <summary>
        /// 平文を暗号化して Base64 で返す
        /// </summary>
        public static string Encrypt(string plainText)
        {
            using (Aes aes = Create())
            using (ICryptoTransform encryptor = aes.CreateEncryptor())
            {
                byte[] plain = Encoding.UTF8.GetBytes(plainText);
                return Convert.ToBase64String(encryptor.TransformFinalBlock(plain, 0, plain.Length));
            }
        }

        /// <summary>
        /// Base64 の暗号文を復号して返す
        /// </summary>
        public static string Decrypt(string cipherText)
        {
            using (Aes aes = Create())
            using (ICryptoTransform decryptor = aes.CreateDecryptor())
            {
                // FromBase64String throws FormatException on text that is not Base64, and
                // TransformFinalBlock throws CryptographicException when the padding fails to
                // check out.
                byte[] cipher = Convert.FromBase64String(cipherText);
                return Encoding.UTF8.GetString(decryptor.TransformFinalBlock(cipher, 0, cipher.Length));
            }
        }

        private static Aes Create()
        {
            Aes aes = Aes.Create();
            aes.Mode = CipherMode.CBC;
            aes.Padding = PaddingMode.PKCS7;
            // ASCII gives one byte per character, so the key constant must be 16, 24 or 32
            // characters long and the IV 16, or these setters throw.
            aes.Key = Encoding.ASCII.GetBytes(Key);
            aes.IV = Encoding.ASCII.GetBytes(IV);
            return aes;
        }
    }
}
