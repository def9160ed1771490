/*
 * Runs ModelDataCache with a license API that answers synchronously, an in-memory index and a real
 * encrypted cache directory under the temp folder. The first fetch takes a license, downloads the
 * gzip file, unzips it and stores it encrypted on disk. A second fetch for the same model reads
 * that file back, and only the license expiry in the index changes. Because every API call answers
 * at once, Fetch has its result before it returns.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Text;
using System.Threading.Tasks;
using Caldatra.VroidSdk.Api;
using Caldatra.VroidSdk.Api.DataModel;
using Caldatra.VroidSdk.Cache;
using Caldatra.VroidSdk.Cache.DataModel;
using Caldatra.VroidSdk.Crypt;
using Caldatra.VroidSdk.IO;
using Xunit;

namespace Delta.Tests.P002
{
    public class ModelDataCacheTests : IDisposable
    {
        /// <summary>The platform's license and download calls, answering at once.</summary>
        sealed class FakeApi : IDownloadLicensePublishable
        {
            public byte[] File;
            public string ExpiresAt = "2030-01-01T00:00:00Z";
            public int Downloads;

            /// <summary>
            /// A model id of "m1" yields the version id "m1-v1", the name under which the cache
            /// file and the index entry are checked.
            /// </summary>
            public void PostDownloadLicenses(string characterModelId, Action<DownloadLicense> onSuccess, Action<ApiErrorFormat> onError) =>
                onSuccess(new DownloadLicense { id = "lic-" + characterModelId, character_model_version_id = characterModelId + "-v1", expires_at = ExpiresAt });

            public void GetDownloadLicensesDownload(string licenseId, Action<byte[]> onSuccess, Action<float> onProgress, Action<ApiErrorFormat> onError)
            {
                // Counted so the test can show that the second fetch did not download again.
                Downloads++;
                onSuccess(File);
            }

            /// <summary>
            /// Calls the cache is not expected to make throw, so the test fails if any of them is
            /// reached.
            /// </summary>
            public void GetDownloadLicensesOptimizedDownload(string licenseId, Action<byte[]> onSuccess, Action<float> onProgress, Action<ApiErrorFormat> onError) =>
                throw new NotSupportedException();
            public void GetDownloadLicenses(string licenseId, Action<DownloadLicense> onSuccess, Action<ApiErrorFormat> onError) => throw new NotSupportedException();
            public Task<DownloadLicense> GetDownloadLicensesAsync(string licenseId) => throw new NotSupportedException();
            public Task<byte[]> GetDownloadLicensesDownloadAsync(string licenseId, Action<float> onProgress) => throw new NotSupportedException();
            public Task<byte[]> GetDownloadLicensesOptimizedDownloadAsync(string licenseId, Action<float> onProgress) => throw new NotSupportedException();
        }

        /// <summary>
        /// An index held in a dictionary; Save and CleanOldCache do nothing, so entries last only
        /// as long as this object.
        /// </summary>
        sealed class MemoryStorage : ICacheStorage<CachedModelData>
        {
            public readonly Dictionary<string, CachedModelData> Entries = new Dictionary<string, CachedModelData>();
            public CachedModelData GetObject(string key) => Entries.TryGetValue(key, out var value) ? value : null;
            public void SetValue(string key, CachedModelData value) => Entries[key] = value;
            public void Save() { }
            public void CleanOldCache(IFileDelete fileDelete) { }
            public void Delete() => Entries.Clear();
        }

        /// <summary>
        /// A fresh directory per test instance, deleted recursively in Dispose.
        /// </summary>
        readonly string _dir = Path.Combine(Path.GetTempPath(), "p002-cache-" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            if (Directory.Exists(_dir)) Directory.Delete(_dir, true);
        }

        static byte[] Gzip(byte[] data)
        {
            var output = new MemoryStream();
            // The stream is read only after the GZipStream is disposed, because disposing writes
            // the final gzip block; MemoryStream.ToArray still works on the closed stream.
            using (var gzip = new GZipStream(output, CompressionMode.Compress)) gzip.Write(data, 0, data.Length);
            return output.ToArray();
        }

        byte[] Fetch(ModelDataCache cache, List<float> progress)
        {
            byte[] result = null;
            // API errors are rethrown with their message, so a failure shows up in the test.
            cache.Fetch(new CharacterModel { id = "m1" }, false, data => result = data, progress.Add, e => throw new Exception(e.message));
            return result;
        }

        [Fact]
        public void Fetch_DownloadsAndUnzipsOnce_ThenServesTheEncryptedCache()
        {
            var model = Encoding.ASCII.GetBytes("glTF model bytes");
            var api = new FakeApi { File = Gzip(model) };
            var storage = new MemoryStorage();
            var file = new CharacterModelVersionCacheFile(_dir, new FileCryptor(new PasswordGenerator("app", "device")));
            var cache = new ModelDataCache(api, file, storage);
            var progress = new List<float>();

            Assert.Equal(model, Fetch(cache, progress));
            // The bytes on disk differ from the model bytes, which shows they were encrypted.
            Assert.NotEqual(model, File.ReadAllBytes(Path.Combine(_dir, "m1-v1")));

            // A later expiry on the second license must replace the stored one.
            api.ExpiresAt = "2031-01-01T00:00:00Z";
            Assert.Equal(model, Fetch(cache, progress));

            Assert.Equal(1, api.Downloads);
            // Each fetch reports a single progress value of 100.
            Assert.Equal(new[] { 100f, 100f }, progress);
            Assert.Equal(new DateTime(2031, 1, 1, 0, 0, 0, DateTimeKind.Utc), storage.Entries["m1-v1"].ExpiresAt);
        }
    }
}
