/*
 * Decompresses gzip bytes on a worker thread by streaming a GZipStream over the input into a
 * MemoryStream and taking its array. Corrupt or non-gzip input, or null data, throws inside the
 * work. In that case FileTask hands back null, unzipped stays null and IsSucceeded ends false.
 */
using System.IO;
using System.IO.Compression;

namespace Delta.Network.Master
{
    /// <summary>
    /// マスターデータの解凍(gzip)。終わるまで IsWaiting が true
    /// </summary>
    public class UnzipTask : FileTask
    {
        public bool IsWaiting { get; private set; } = true;

        public bool IsSucceeded { get; private set; }

        /// <summary>解凍したデータ</summary>
        public byte[] unzipped;

        public UnzipTask(byte[] data)
        {
            Run(() =>
            {
                using (var input = new GZipStream(new MemoryStream(data), CompressionMode.Decompress))
                using (var output = new MemoryStream())
                {
                    input.CopyTo(output);
                    return output.ToArray();
                }
            }, result =>
            {
                unzipped = result;
                IsSucceeded = result != null;
                IsWaiting = false;
            });
        }
    }
}
