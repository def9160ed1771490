/*
 * Returns a character model's file bytes by first posting a download license, then looking up the
 * cache index by the license's file name. A hit whose file still exists refreshes the entry, saves
 * the index, cleans old entries and returns the decrypted file. Otherwise old entries are cleaned,
 * the file is downloaded (plain or optimized), inflated if gzipped, saved encrypted, recorded in
 * the index and returned.
 */
using System;
using System.IO;
using System.IO.Compression;
using Caldatra.VroidSdk.Api;
using Caldatra.VroidSdk.Api.DataModel;
using Caldatra.VroidSdk.Cache.DataModel;
using Caldatra.VroidSdk.IO;

namespace Caldatra.VroidSdk.Cache
{
    /// <summary>
    /// Cache of the character models downloaded through a download license issued for the
    /// signed-in account. Entries are keyed by the license's file name.
    /// </summary>
    public sealed class ModelDataCache
    {
        private readonly IDownloadLicensePublishable _api;
        private readonly IFileReadWriteDelete _cryptoFileReadWrite;
        private readonly ICacheStorage<CachedModelData> _storage;

        public ModelDataCache(IDownloadLicensePublishable api, IFileReadWriteDelete cryptoFileReadWrite,
            ICacheStorage<CachedModelData> storage, ICacheMigrator<CachedModelData> migrator = null)
        {
            _api = api;
            _cryptoFileReadWrite = cryptoFileReadWrite;
            _storage = storage;
        }

        /// <summary>
        /// Issues (or gets back) the model's license, then gives the cached file or downloads it.
        /// onDownloadProgress gets 100 when the data is ready.
        /// </summary>
        public void Fetch(CharacterModel characterModel, bool optimized, Action<byte[]> onSuccess,
            Action<float> onDownloadProgress, Action<ApiErrorFormat> onFailed)
        {
            _api.PostDownloadLicenses(characterModel.id, license =>
            {
                var modelData = _storage.GetObject(license.FileName);
                // Both the index entry and its file must be present; an entry whose file is gone
                // falls through to a fresh download that replaces the entry.
                if (modelData != null && _cryptoFileReadWrite.IsFileExist(modelData.FileName))
                {
                    modelData.UpdateToLongestExpirationTime(license.ExpiresAtDateTime());
                    _storage.SetValue(modelData.FileName, modelData);
                    // The entry is updated and the index saved before cleanup runs, so cleanup
                    // judges this entry by its refreshed times.
                    _storage.Save();
                    _storage.CleanOldCache(_cryptoFileReadWrite);

                    onDownloadProgress?.Invoke(100f);
                    onSuccess?.Invoke(_cryptoFileReadWrite.Load(modelData.FileName));
                    return;
                }

                // On a miss, cleanup runs before the download rather than after, so it cannot drop
                // the entry that onDownloaded adds.
                _storage.CleanOldCache(_cryptoFileReadWrite);

                Action<byte[]> onDownloaded = binary =>
                {
                    // Compressed replies are inflated before saving, so a later cache hit returns
                    // the same bytes that this download hands to onSuccess.
                    if (IsGzipBinary(binary))
                    {
                        binary = DecompressGzipBinary(binary);
                    }

                    _cryptoFileReadWrite.Save(license.FileName, binary);
                    _storage.SetValue(license.FileName, new CachedModelData(license.FileName, license.ExpiresAtDateTime()));
                    _storage.Save();

                    onDownloadProgress?.Invoke(100f);
                    onSuccess?.Invoke(binary);
                };

                if (optimized)
                {
                    _api.GetDownloadLicensesOptimizedDownload(license.id, onDownloaded, onDownloadProgress, onFailed);
                }
                else
                {
                    _api.GetDownloadLicensesDownload(license.id, onDownloaded, onDownloadProgress, onFailed);
                }
            }, onFailed);
        }

        private static bool IsGzipBinary(byte[] binary)
        {
            // Checks the two-byte gzip magic number 1F 8B; the length must exceed 2, so a 2-byte
            // array is never treated as gzip.
            return binary.Length > 2 && binary[0] == 0x1F && binary[1] == 0x8B;
        }

        private static byte[] DecompressGzipBinary(byte[] gzipBinary)
        {
            using (var input = new GZipStream(new MemoryStream(gzipBinary), CompressionMode.Decompress))
            using (var output = new MemoryStream())
            {
                input.CopyTo(output);
                return output.ToArray();
            }
        }
    }
}
