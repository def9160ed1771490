/*
 * Static helpers shared by the platform clients: MD5 hex digests, AES decryption keyed by a
 * password, mapping exceptions onto a Response, and packing files into an in-memory zip. The
 * methods keep no state and do not call each other. BufferSize holds the same 1 MiB value that
 * Decrypt writes out literally for its read chunks.
 */
namespace Vrc.Platform.Common
{
    using ICSharpCode.SharpZipLib.Zip;
    using SimpleJSON;
    using System;
    using System.IO;
    using System.Net;
    using System.Security.Cryptography;
    using System.Text;
    using Vrc.Platform.Data.Model;

    public class Utils
    {
        public const int BufferSize = 0x100000;

        public static string GetMD5(string s)
        {
            MD5CryptoServiceProvider provider = new MD5CryptoServiceProvider();
            // The text is hashed as its UTF-8 bytes.
            byte[] bytes = Encoding.UTF8.GetBytes(s);
            byte[] buffer2 = provider.ComputeHash(bytes);
            provider.Clear();
            StringBuilder builder = new StringBuilder();
            foreach (byte num in buffer2)
            {
                // The format "x2" gives two lowercase hex digits per byte, so the 16-byte digest
                // becomes a 32-character string.
                builder.Append(num.ToString("x2"));
            }
            return builder.ToString();
        }

        public static string GetMD5(byte[] data)
        {
            MD5CryptoServiceProvider provider = new MD5CryptoServiceProvider();
            byte[] buffer = provider.ComputeHash(data);
            provider.Clear();
            StringBuilder builder = new StringBuilder();
            foreach (byte num in buffer)
            {
                builder.Append(num.ToString("x2"));
            }
            return builder.ToString();
        }

        public static byte[] Decrypt(byte[] cipherBytes, string password)
        {
            int num;
            byte[] buffer = new byte[0x100000];
            // The key is the SHA-256 hash of the password's ASCII bytes, and all 32 hash bytes
            // become the 256-bit AES key. Encoding.ASCII turns any non-ASCII character into '?'
            // before hashing.
            byte[] buffer2 = SHA256.Create().ComputeHash(Encoding.ASCII.GetBytes(password));
            byte[] iV = new byte[0x10];
            byte[] rgbKey = new byte[0x20];
            Array.Copy(buffer2, 0, rgbKey, 0, 0x20);
            Aes aes = Aes.Create();
            aes.Mode = CipherMode.CBC;
            aes.Key = rgbKey;
            aes.IV = iV;
            using (MemoryStream stream = new MemoryStream())
            {
                byte[] buffer5;
                ICryptoTransform transform = aes.CreateDecryptor();
                using (MemoryStream stream2 = new MemoryStream(cipherBytes))
                {
                    using (CryptoStream stream3 = new CryptoStream(stream, transform, CryptoStreamMode.Write))
                    {
                        // Ciphertext is pushed through the decrypting stream in chunks of up to 1
                        // MiB, and the plaintext builds up in the outer MemoryStream.
                        while ((num = stream2.Read(buffer, 0, 0x100000)) > 0)
                        {
                            stream3.Write(buffer, 0, num);
                        }
                        // FlushFinalBlock decrypts the last block and removes its padding, which
                        // is PKCS7 by default for Aes. A wrong password or corrupt data can throw
                        // here. The plaintext is copied out before the CryptoStream is disposed.
                        stream3.FlushFinalBlock();
                        buffer5 = stream.ToArray();
                    }
                }
                return buffer5;
            }
        }

        /// <summary>
        /// Fills the given Response in place instead of returning a new one.
        /// </summary>
        public static void HandleException(Exception e, Response methodRespose)
        {
            if (e is WebException)
            {
                WebException response = (WebException) e;
                // For an HTTP 500 reply, the body is read as JSON, and its "Error" field replaces
                // the exception text as the error message.
                if ((response.Response is HttpWebResponse) && ((response.Response as HttpWebResponse).StatusCode == HttpStatusCode.InternalServerError))
                {
                    StreamReader reader = new StreamReader((response.Response as HttpWebResponse).GetResponseStream(), Encoding.UTF8);
                    methodRespose.Status = StatusCode.InternalServerError;
                    JSONNode node = JSON.Parse(reader.ReadToEnd());
                    methodRespose.Error = node["Error"].Value;
                }
                else if ((response.Response is HttpWebResponse) && ((response.Response as HttpWebResponse).StatusCode == HttpStatusCode.BadRequest))
                {
                    methodRespose.Status = StatusCode.BadRequest;
                    methodRespose.Error = e.Message;
                }
                else
                {
                    // Any other WebException keeps the exception message. This includes other HTTP
                    // statuses and failures that have no HTTP response at all, such as a failed
                    // connection.
                    methodRespose.Status = StatusCode.WebException;
                    methodRespose.Error = e.Message;
                }
            }
            else
            {
                // Non-web exceptions of every kind are reported as SystemException.
                methodRespose.Status = StatusCode.SystemException;
                methodRespose.Error = e.Message;
            }
        }

        public static byte[] CreateZipBuffer(string[] files)
        {
            byte[] buffer;
            using (MemoryStream stream = new MemoryStream())
            {
                using (ZipOutputStream stream2 = new ZipOutputStream(stream))
                {
                    foreach (string str in files)
                    {
                        // Each entry is named by its file name only, so folders are dropped. A
                        // .jpeg extension in any letter case becomes .jpg; for example,
                        // "C:\pics\Cat.JPEG" is stored as "Cat.jpg".
                        string path = Path.GetFileName(str);
                        if (Path.GetExtension(str).ToLower().Equals(".jpeg"))
                        {
                            path = Path.GetFileNameWithoutExtension(str) + ".jpg";
                        }
                        ZipEntry entry = new ZipEntry(path);
                        stream2.PutNextEntry(entry);
                        // Each file is read whole into memory before it is written into its entry.
                        byte[] buffer2 = File.ReadAllBytes(str);
                        stream2.Write(buffer2, 0, buffer2.Length);
                    }
                    // Finish writes the zip's central directory. Close also closes the
                    // MemoryStream, but ToArray below still works on a closed MemoryStream.
                    stream2.Finish();
                    stream2.Close();
                }
                buffer = stream.ToArray();
            }
            return buffer;
        }
    }
}
