/*
 * Covers Utils helpers without a server. GetMD5 gives lowercase hex for both strings and bytes,
 * and Decrypt inverts P003Env.Encrypt. CreateZipBuffer stores files under their names with .JPEG
 * renamed to .jpg. The class is not in the P003 collection, as it touches no shared environment.
 */
using System.Collections.Generic;
using System.IO;
using System.Text;
using ICSharpCode.SharpZipLib.Zip;
using Vrc.Platform.Common;
using Xunit;

namespace Delta.Tests.P003
{
    public class UtilsTests
    {
        [Fact]
        public void Md5_Decrypt_AndZipBuffer()
        {
            // Expects the standard MD5 digest of abc as lowercase hex. The byte overload must give
            // the same text for the UTF-8 bytes.
            Assert.Equal("900150983cd24fb0d6963f7d28e17f72", Utils.GetMD5("abc"));
            Assert.Equal(Utils.GetMD5("abc"), Utils.GetMD5(Encoding.UTF8.GetBytes("abc")));

            // Seventeen bytes span two AES blocks, so a padded, partial last block is exercised.
            byte[] plain = Encoding.ASCII.GetBytes("seventeen bytes!!");
            Assert.Equal(plain, Utils.Decrypt(P003Env.Encrypt(plain, "k"), "k"));

            string dir = P003Env.NewDir();
            string a = Path.Combine(dir, "a.JPEG"), b = Path.Combine(dir, "b.png");
            File.WriteAllBytes(a, new byte[] { 1, 2 });
            File.WriteAllBytes(b, new byte[] { 3 });
            var entries = new Dictionary<string, long>();
            using (var zip = new ZipInputStream(new MemoryStream(Utils.CreateZipBuffer(new[] { a, b }))))
                for (ZipEntry e = zip.GetNextEntry(); e != null; e = zip.GetNextEntry())
                {
                    var content = new MemoryStream();
                    zip.CopyTo(content);
                    entries[e.Name] = content.Length;
                }
            // Entry names map to uncompressed lengths: a.JPEG with 2 bytes becomes a.jpg, and
            // b.png keeps its name with 1 byte.
            Assert.Equal(new Dictionary<string, long> { { "a.jpg", 2 }, { "b.png", 1 } }, entries);
        }

        [Fact]
        public void Decrypt_WrongPassword_Throws()
        {
            byte[] cipher = P003Env.Encrypt(Encoding.ASCII.GetBytes("secret part"), "right");

            // ThrowsAny also accepts types derived from CryptographicException, not only that
            // exact type.
            Assert.ThrowsAny<System.Security.Cryptography.CryptographicException>(() => Utils.Decrypt(cipher, "wrong"));
        }
    }
}
