/*
 * Returns model bytes for a download license, using a local file cache when it can and downloading
 * otherwise. Fetch and FetchAsync both first obtain the license and look up its FileName in the
 * storage. On a hit whose file still exists, they refresh the entry's expiry from the license,
 * save, trim old entries and load the file. On a miss, they trim the cache, download the optimized
 * or normal binary, and gunzip it when it starts with the gzip signature. They then write it,
 * record a new CachedModelData and save. Fetch works through callbacks, while FetchAsync awaits
 * and posts progress to the caller's SynchronizationContext.
 */
using System;
using System.IO.Compression;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Caldatra.VroidSdk.Api;
using Caldatra.VroidSdk.Api.DataModel;
using Caldatra.VroidSdk.Cache.DataModel;
using Caldatra.VroidSdk.Cache.Migrate;
using Caldatra.VroidSdk.IO;
using Caldatra.VroidSdk.Logger;

namespace Caldatra.VroidSdk.Cache
{
    /// <summary>
    /// 一時的にダウンロードした3Dモデルのキャッシュ
    /// </summary>
    public sealed class MultiplayModelDataCache
    {
        /// <summary>
        /// 3Dモデルのダウンロードに必要な通信を行うAPI
        /// </summary>
        private IModelDownloadable _modelDownloadableApi;

        /// <summary>
        /// モデルファイルの保存などを行うファイルオブジェクト
        /// </summary>
        private IFileReadWriteDelete _cryptoFileReadWrite;

        /// <summary>
        /// キャッシュを保存しておくストレージ
        /// </summary>
        private ICacheStorage<CachedModelData> _storage;

        public MultiplayModelDataCache(
            IModelDownloadable modelDownloadableApi,
            IFileReadWriteDelete cryptoFileReadWrite,
            ICacheStorage<CachedModelData> storage,
            ICacheMigrator<CachedModelData> migrator = null)
        {
            _modelDownloadableApi = modelDownloadableApi;
            _cryptoFileReadWrite = cryptoFileReadWrite;
            _storage = storage;
        }

        /// <summary>
        /// キャッシュデータを取得する。キャッシュされていない場合、サーバーからダウンロードを行う。
        /// コールバックメソッドはメインスレッド上で実行される。
        /// </summary>
        /// <param name="downloadLicenseId">ダウンロード許諾証のID</param>
        /// <param name="optimized">最適化されたモデルを使用するか。</param>
        /// <param name="onSuccess">成功時に呼ばれる</param>
        /// <param name="onDownloadProgress">ダウンロード中に定期的に呼ばれる。パーセント表示の百分率</param>
        /// <param name="onFailed">失敗時</param>
        public void Fetch(
            string downloadLicenseId,
            bool optimized,
            Action<byte[]> onSuccess,
            Action<float> onDownloadProgress,
            Action<ApiErrorFormat> onFailed)
        {
            _modelDownloadableApi.GetDownloadLicenses(downloadLicenseId, license =>
            {
                // The license's FileName serves both as the storage key and as the name given to
                // the file store.
                var modelData = _storage.GetObject(license.FileName);
                if (modelData != null && _cryptoFileReadWrite.IsFileExist(modelData.FileName))
                {
                    // The entry is refreshed from this license's expiry and saved before
                    // CleanOldCache runs, so the cleanup sees the refreshed entry.
                    modelData.UpdateToLongestExpirationTime(license.ExpiresAtDateTime());
                    _storage.SetValue(modelData.FileName, modelData);
                    _storage.Save();
                    _storage.CleanOldCache(_cryptoFileReadWrite);

                    // Progress jumps straight to 100 because nothing is downloaded on a hit.
                    onDownloadProgress?.Invoke(100f);
                    onSuccess?.Invoke(_cryptoFileReadWrite.Load(modelData.FileName));
                    return;
                }

                // Trimming runs before the new entry is added and not again afterwards. After a
                // miss, the cache can therefore hold one entry more than the limit until the next
                // cleanup.
                _storage.CleanOldCache(_cryptoFileReadWrite);

                if (optimized)
                {
                    _modelDownloadableApi.GetDownloadLicensesOptimizedDownload(license.id, binary =>
                    {
                        SdkLogger.Log("GetDownloadLicenseDownload");
                        // Gzip-compressed responses are detected by their header and decompressed
                        // first, so the cached file and onSuccess both receive the plain bytes.
                        if (IsGzipBinary(binary))
                        {
                            binary = DecompressGzipBinary(binary);
                        }

                        SdkLogger.Log("Save");
                        _cryptoFileReadWrite.Save(license.FileName, binary);
                        SdkLogger.Log("storage set");
                        // The new entry takes its file name and expiry from the license and is
                        // persisted right away by Save.
                        _storage.SetValue(license.FileName, new CachedModelData(license.FileName, license.ExpiresAtDateTime()));
                        SdkLogger.Log("update storage");
                        _storage.Save();

                        onDownloadProgress?.Invoke(100f);
                        SdkLogger.Log("onSuccess Invoke");
                        onSuccess?.Invoke(binary);
                    }, onDownloadProgress, onFailed);
                    return;
                }

                // This non-optimized path repeats the optimized one; only the API call differs.
                _modelDownloadableApi.GetDownloadLicensesDownload(license.id, binary =>
                {
                    SdkLogger.Log("GetDownloadLicenseDownload");
                    if (IsGzipBinary(binary))
                    {
                        binary = DecompressGzipBinary(binary);
                    }

                    SdkLogger.Log("Save");
                    _cryptoFileReadWrite.Save(license.FileName, binary);
                    SdkLogger.Log("storage set");
                    _storage.SetValue(license.FileName, new CachedModelData(license.FileName, license.ExpiresAtDateTime()));
                    SdkLogger.Log("update storage");
                    _storage.Save();

                    onDownloadProgress?.Invoke(100f);
                    SdkLogger.Log("onSuccess Invoke");
                    onSuccess?.Invoke(binary);
                }, onDownloadProgress, onFailed);
            }, onFailed);
        }

        ///<summary>
        /// ダウンロード許諾証を取得する。
        /// コールバックメソッドはメインスレッド上で実行される。
        ///</summary>
        public void FetchLicense(
            string downloadLicenseId,
            Action<DownloadLicense> onSuccess,
            Action<ApiErrorFormat> onFailed)
        {
            _modelDownloadableApi.GetDownloadLicenses(downloadLicenseId, onSuccess,onFailed);
        }

        public async Task<byte[]> FetchAsync(
            string downloadLicenseId,
            bool optimized,
            Action<float> onDownloadProgress = null)
        {
            // Captured before the first ConfigureAwait(false), after which continuations may run
            // on pool threads. Every callback is posted back through this context. It is used
            // without a null check, so the caller needs a current SynchronizationContext.
            var context = SynchronizationContext.Current;
            var license = await _modelDownloadableApi.GetDownloadLicensesAsync(downloadLicenseId).ConfigureAwait(false);
            var modelData = _storage.GetObject(license.FileName);
            if (modelData != null && _cryptoFileReadWrite.IsFileExist(modelData.FileName))
            {
                // On a hit, the refresh, save, cleanup and file read all run on a pool thread.
                var data = await LoadCachedAndSaveAsync(modelData, license).ConfigureAwait(false);
                context.Post(_ => { onDownloadProgress?.Invoke(100); }, default);
                return data;
            }

            _storage.CleanOldCache(_cryptoFileReadWrite);

            byte[] binary;

            if (optimized)
            {
                binary = await _modelDownloadableApi
                    .GetDownloadLicensesOptimizedDownloadAsync(license.id, progress =>
                    {
                        // Each progress report is posted, so the callback runs on the captured
                        // context rather than on the download thread.
                        context.Post(_ => { onDownloadProgress?.Invoke(progress); }, default);
                    }).ConfigureAwait(false);
            }
            else
            {
                binary = await _modelDownloadableApi
                    .GetDownloadLicensesDownloadAsync(license.id, progress =>
                    {
                        context.Post(_ => { onDownloadProgress?.Invoke(progress); }, default);
                    }).ConfigureAwait(false);
            }

            // Decompression runs on whichever thread resumed the await.
            if (IsGzipBinary(binary))
            {
                binary = DecompressGzipBinary(binary);
            }

            // The file write and storage save are moved to a pool thread. The bytes returned are
            // the same decompressed bytes that were written to disk.
            await Task.Run(() =>
            {
                _cryptoFileReadWrite.Save(license.FileName, binary);
                _storage.SetValue(license.FileName,
                    new CachedModelData(license.FileName, license.ExpiresAtDateTime()));
                _storage.Save();
            }).ConfigureAwait(false);


            // Completion is posted rather than invoked, so the callback may run after the task has
            // already finished.
            context.Post(_ => { onDownloadProgress?.Invoke(100); }, default);
            return binary;
        }

        /// <summary>
        /// キャッシュを削除する
        /// </summary>
        public void DeleteStorage()
        {
            _storage.Delete();
        }

        /// <summary>
        /// Performs the same steps as Fetch's cache-hit branch, inside Task.Run so the file I/O
        /// stays off the caller's thread.
        /// </summary>
        private Task<byte[]> LoadCachedAndSaveAsync(CachedModelData modelData, DownloadLicense license)
        {
            return Task.Run(() =>
            {
                modelData.UpdateToLongestExpirationTime(license.ExpiresAtDateTime());
                _storage.SetValue(modelData.FileName, modelData);
                _storage.Save();
                _storage.CleanOldCache(_cryptoFileReadWrite);
                return _cryptoFileReadWrite.Load(modelData.FileName);
            });
        }

        private bool IsGzipBinary(byte[] binary)
        {
            // 31 and 139 are the two magic bytes that begin every gzip stream (RFC 1952). At least
            // three bytes are required, so an array of two bytes or fewer is never treated as
            // gzip.
            return binary.Length > 2 && binary[0] == 31 && binary[1] == 139;
        }

        private byte[] DecompressGzipBinary(byte[] gzipBinary)
        {
            // Reads the decompressed stream in 4 KB chunks until Read returns 0, collecting the
            // output in a MemoryStream. A corrupt gzip body makes Read throw.
            var buffer = new byte[4096];
            using (var memoryStream = new MemoryStream(gzipBinary))
            using (var unzipMemoryStream = new MemoryStream())
            using (var zipStream = new GZipStream(memoryStream, CompressionMode.Decompress))
            {
                int remaining;
                while ((remaining = zipStream.Read(buffer, 0, buffer.Length)) > 0)
                {
                    unzipMemoryStream.Write(buffer, 0, remaining);
                }

                return unzipMemoryStream.ToArray();
            }
        }
    }
}
