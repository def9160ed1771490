/*
 * Locates and handles one model file of the older cache layout. Its path joins temporaryCachePath,
 * baseDirectoryName, a fixed folder name and the file name, in that order. Load, Save and
 * existence checks go through the injected IFileReadWrite, while Delete and DeleteAll act on the
 * file system directly.
 */
using System.IO;
using System.Security.Cryptography;
using Caldatra.VroidSdk.Cache.DataModel;
using Caldatra.VroidSdk.IO;
using UnityEngine;

namespace Caldatra.VroidSdk.Cache.Legacy
{
    /// <summary>
    /// ダウンロードした3Dモデルのデータを保持するクラス
    /// </summary>
    internal sealed class LegacyMultiplayModelData
    {
        private readonly IFileReadWrite _fileReadWrite;
        private readonly string _fileName;
        private readonly string _temporaryCachePath;
        private readonly string _baseDirectoryName;

        public LegacyMultiplayModelData(string fileName, string temporaryCachePath, string baseDirectoryName, IFileReadWrite fileReadWrite)
        {
            _fileReadWrite = fileReadWrite;
            _temporaryCachePath = temporaryCachePath;
            _baseDirectoryName = baseDirectoryName;
            _fileName = fileName;
        }

        public byte[] Load()
        {
            return _fileReadWrite.Load(ExpandFilePath());
        }

        public bool IsFileExist()
        {
            return _fileReadWrite.IsFileExist(ExpandFilePath());
        }

        public void Save(byte[] data)
        {
            _fileReadWrite.Save(ExpandFilePath(), data);
        }

        /// <summary>
        /// Existence is checked through IFileReadWrite first, so a missing file is a no-op.
        /// </summary>
        public void Delete()
        {
            if (IsFileExist())
            {
                File.Delete(ExpandFilePath());
            }
        }

        private string ExpandFilePath()
        {
            return Path.Combine(SaveModelFileDir(_temporaryCachePath, _baseDirectoryName), _fileName);
        }

        /// <summary>
        /// Removes the whole legacy folder and everything under it recursively, and does nothing
        /// when the folder is absent.
        /// </summary>
        public static void DeleteAll(string temporaryCachePath, string baseDirectoryName)
        {
            var path = SaveModelFileDir(temporaryCachePath, baseDirectoryName);
            if (Directory.Exists(path))
            {
                Directory.Delete(path, true);
            }
        }

        /// <summary>
        /// Every legacy model file lives directly inside this one folder, so DeleteAll clears them
        /// all at once.
        /// </summary>
        private static string SaveModelFileDir(string temporaryCachePath, string baseDirectoryName)
        {
            return Path.Combine(temporaryCachePath, baseDirectoryName, "multiplay_character_model_version_cache_files");
        }
    }
}
