/*
 * Maps cache file names onto one directory and forwards load, exists and save to the wrapped
 * reader/writer, so those go through its encryption, while delete removes the file directly.
 */
using System.IO;
using Caldatra.VroidSdk.IO;

namespace Caldatra.VroidSdk.Cache
{
    /// <summary>
    /// The cached model files: names relative to one directory, read and written through the given
    /// (encrypting) reader/writer.
    /// </summary>
    public sealed class CharacterModelVersionCacheFile : IFileReadWriteDelete
    {
        private readonly string _directoryPath;
        private readonly IFileReadWrite _fileReadWrite;

        public CharacterModelVersionCacheFile(string directoryPath, IFileReadWrite fileReadWrite)
        {
            _directoryPath = directoryPath;
            _fileReadWrite = fileReadWrite;
        }

        public byte[] Load(string filePath)
        {
            return _fileReadWrite.Load(ExpandFilePath(filePath));
        }

        public bool IsFileExist(string filePath)
        {
            return _fileReadWrite.IsFileExist(ExpandFilePath(filePath));
        }

        public void Save(string filePath, byte[] data)
        {
            _fileReadWrite.Save(ExpandFilePath(filePath), data);
        }

        /// <summary>
        /// A missing file is ignored.
        /// </summary>
        public void Delete(string filePath)
        {
            // Goes straight to the file system, on the same expanded path the other methods pass
            // to the reader/writer.
            var path = ExpandFilePath(filePath);
            if (File.Exists(path))
            {
                File.Delete(path);
            }
        }

        private string ExpandFilePath(string filePath)
        {
            // Path.Combine joins the two, e.g. directory "cache" and name "v1" give "cache", the
            // platform separator and "v1"; a rooted filePath replaces the directory entirely.
            return Path.Combine(_directoryPath, filePath);
        }
    }
}
