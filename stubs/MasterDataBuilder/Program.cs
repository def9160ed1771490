// Build step for the master tables (a tool, not a stand-in):
//   MasterDataBuilder SQL_DIR OUT_DIR
// Each SQL_DIR/<name>.sql (CREATE TABLE and INSERT text) is run into a new SQLite file, which is written as
// OUT_DIR/<name>.db in the form MasterDataManager reads back (StreamingAssets "db/<name>.db" and the server's
// master_data/download): gzip of the SQLite file, then AES-CBC with PKCS7 padding, its 16-byte IV first, with the
// key (ASCII, 16, 24 or 32 bytes) of the setting DELTA_MASTER_KEY, as CryptManager decrypts.
using System;
using System.IO;
using System.IO.Compression;
using System.Security.Cryptography;
using System.Text;
using SQLite;

namespace MasterDataBuilder
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length != 2)
            {
                Console.Error.WriteLine("usage: MasterDataBuilder SQL_DIR OUT_DIR (key in the setting DELTA_MASTER_KEY)");
                return 2;
            }
            byte[] key = Encoding.ASCII.GetBytes(Environment.GetEnvironmentVariable("DELTA_MASTER_KEY") ?? "");
            if (key.Length != 16 && key.Length != 24 && key.Length != 32)
            {
                Console.Error.WriteLine("MasterDataBuilder: DELTA_MASTER_KEY must be 16, 24 or 32 ASCII characters");
                return 2;
            }
            string[] sources = Directory.GetFiles(args[0], "*.sql");
            Array.Sort(sources, StringComparer.Ordinal);
            Directory.CreateDirectory(args[1]);
            foreach (string source in sources)
            {
                string name = Path.GetFileNameWithoutExtension(source);
                byte[] db;
                try
                {
                    db = BuildDatabase(File.ReadAllText(source, Encoding.UTF8));
                }
                catch (SQLiteException e)
                {
                    Console.Error.WriteLine(source + ": " + e.Message);
                    return 1;
                }
                string target = Path.Combine(args[1], name + ".db");
                File.WriteAllBytes(target, Encrypt(Gzip(db), key));
                Console.WriteLine("MasterDataBuilder: " + target);
            }
            return 0;
        }

        /// <summary>Runs the SQL text into a new SQLite file and returns the file's bytes.</summary>
        static byte[] BuildDatabase(string sql)
        {
            string path = Path.Combine(Path.GetTempPath(), "masterdata-" + Guid.NewGuid().ToString("N") + ".db");
            try
            {
                using (var connection = new SQLiteConnection(path, SQLiteOpenFlags.Create | SQLiteOpenFlags.ReadWrite))
                {
                    string error;
                    var result = (SQLite3.Result)SQLitePCL.raw.sqlite3_exec(connection.Handle, sql, null, null, out error);
                    if (result != SQLite3.Result.OK)
                    {
                        throw SQLiteException.New(result, error);
                    }
                }
                return File.ReadAllBytes(path);
            }
            finally
            {
                File.Delete(path);
            }
        }

        static byte[] Gzip(byte[] data)
        {
            using (var output = new MemoryStream())
            {
                using (var gzip = new GZipStream(output, CompressionMode.Compress))
                {
                    gzip.Write(data, 0, data.Length);
                }
                return output.ToArray();
            }
        }

        static byte[] Encrypt(byte[] data, byte[] key)
        {
            using (var aes = Aes.Create())
            {
                aes.Mode = CipherMode.CBC;
                aes.Padding = PaddingMode.PKCS7;
                aes.Key = key;
                aes.GenerateIV();
                using (var encryptor = aes.CreateEncryptor())
                using (var output = new MemoryStream())
                {
                    output.Write(aes.IV, 0, aes.IV.Length);
                    byte[] cipher = encryptor.TransformFinalBlock(data, 0, data.Length);
                    output.Write(cipher, 0, cipher.Length);
                    return output.ToArray();
                }
            }
        }
    }
}
