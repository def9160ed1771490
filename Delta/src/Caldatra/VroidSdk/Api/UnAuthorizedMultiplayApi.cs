/*
 * These calls reach download-license endpoints without needing sign-in: reading a license, and
 * fetching the model bytes in plain or optimized form. Each has a callback variant and a Task
 * variant. The constructors either build an UnAuthorizedClient from a config and a driver, or take
 * any IApiRequestable, which is how MultiplayApi passes in its signed-in Client. Downloads ask for
 * gzip, take a timeout in seconds that defaults to 300, and forward progress values. Callback
 * failures are converted with ConvertErrorResponse and never retried, while the Task variants let
 * exceptions propagate.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Caldatra.VroidSdk.Api.DataModel;
using Caldatra.VroidSdk.Networking.Drivers;
using Caldatra.VroidSdk.Networking.Connections;
using Caldatra.VroidSdk.Networking;
using Caldatra.VroidSdk.Oauth;
using Caldatra.VroidSdk.Oauth.DataModel;

namespace Caldatra.VroidSdk.Api {
    public class UnAuthorizedMultiplayApi : ApiBase, IModelDownloadable {
        /// <summary>
        /// Creates an HttpClientDriver bound to the given SynchronizationContext, then chains to
        /// the driver constructor.
        /// </summary>
        public UnAuthorizedMultiplayApi(ISdkConfig config, SynchronizationContext context) :
            this(config, new HttpClientDriver(context)) {
        }

        public UnAuthorizedMultiplayApi(ISdkConfig config, IHttpConnectionDriver driver) : base(
            new UnAuthorizedClient(config, driver)) {
        }

        public UnAuthorizedMultiplayApi(IApiRequestable client) : base(client) {
        }

        /// <summary>
        /// ダウンロードライセンス情報の取得
        /// </summary>
        /// <param name="licenseId">ダウンロードライセンスID</param>
        /// <param name="onSuccess">成功時コールバック</param>
        /// <param name="onError">失敗時コールバック（レスポンスのステータスコードが2xx以外）</param>
        public void GetDownloadLicenses(string licenseId, Action<DownloadLicense> onSuccess,
            Action<ApiErrorFormat> onError) {
            // No fields are added, because the license ID travels in the path.
            var httpParam = new HttpParam();

            // licenseId is inserted into the path exactly as given.
            _client.ApiConnection($"/api/download_licenses/{licenseId}", httpParam)
                .GetAsync(response => { OnSuccessCallback(response, onSuccess, onError); }, error => {
                    // Unlike the authenticated calls, a failure is only converted and reported; no
                    // retry is made.
                    onError?.Invoke(ConvertErrorResponse(error.Response));
                });
        }

        /// <summary>
        /// Multiply API for 認証不要の通常ダウンロード
        /// </summary>
        /// <param name="licenseId">ダウンロードライセンスID</param>
        /// <param name="onSuccess">成功時コールバック</param>
        /// <param name="onProgress">進捗報告用コールバック</param>
        /// <param name="onError">失敗時コールバック（レスポンスのステータスコードが2xx以外）</param>
        public void GetDownloadLicensesDownload(string licenseId, Action<byte[]> onSuccess, Action<float> onProgress,
            Action<ApiErrorFormat> onError) {
            // 300 is the timeout in seconds used when the caller gives none.
            GetDownloadLicensesDownload(licenseId, 300, onSuccess, onProgress, onError);
        }

        /// <summary>
        /// Multiply API for 認証不要の通常ダウンロード
        /// </summary>
        /// <param name="licenseId">ダウンロードライセンスID</param>
        /// <param name="timeout">リクエストタイムアウト時間（秒）</param>
        /// <param name="onSuccess">成功時コールバック</param>
        /// <param name="onProgress">進捗報告用コールバック</param>
        /// <param name="onError">失敗時コールバック（レスポンスのステータスコードが2xx以外）</param>
        public void GetDownloadLicensesDownload(string licenseId, int timeout, Action<byte[]> onSuccess,
            Action<float> onProgress, Action<ApiErrorFormat> onError) {
            // Only Accept-Encoding is set, and the connection is created with no query parameters.
            var headers = new Dictionary<string, string> {
                {"Accept-Encoding", "gzip"}
            };

            // バイナリデータの転送が発生するので、転送量削減のためにgzip圧縮しておく
            var connection =
                _client.ApiConnection($"/api/download_licenses/{licenseId}/download", null, headers, timeout);
            // The progress handler is assigned before GetAsync starts the request. Each value is
            // forwarded as it comes, and a null onProgress is ignored.
            connection.OnDownloadProgressChanged = val => { onProgress?.Invoke(val); };
            // onSuccess receives the raw body bytes; no JSON parsing is done here.
            connection.GetAsync(response => { onSuccess?.Invoke(response.Data); }, error => {
                onError?.Invoke(ConvertErrorResponse(error.Response));
            });
        }
        
        /// <summary>
        /// Multiply API for 認証不要の最適化済みダウンロード
        /// </summary>
        /// <param name="licenseId">ダウンロードライセンスID</param>
        /// <param name="onSuccess">成功時コールバック</param>
        /// <param name="onProgress">進捗報告用コールバック</param>
        /// <param name="onError">失敗時コールバック（レスポンスのステータスコードが2xx以外）</param>
        public void GetDownloadLicensesOptimizedDownload(string licenseId, Action<byte[]> onSuccess, Action<float> onProgress, Action<ApiErrorFormat> onError)
        {
            // The same 300-second default as the plain download.
            GetDownloadLicensesOptimizedDownload(licenseId, 300, onSuccess, onProgress, onError);
        }
        
        /// <summary>
        /// Multiply API for 認証不要の最適化済みダウンロード
        /// </summary>
        /// <param name="licenseId">ダウンロードライセンスID</param>
        /// <param name="timeout">リクエストタイムアウト時間（秒）</param>
        /// <param name="onSuccess">成功時コールバック</param>
        /// <param name="onProgress">進捗報告用コールバック</param>
        /// <param name="onError">失敗時コールバック（レスポンスのステータスコードが2xx以外）</param>
        public void GetDownloadLicensesOptimizedDownload(string licenseId, int timeout, Action<byte[]> onSuccess, Action<float> onProgress, Action<ApiErrorFormat> onError)
        {
            var headers = new Dictionary<string, string>
            {
                {"Accept-Encoding", "gzip"}
            };
 
            // バイナリデータの転送が発生するので、転送量削減のためにgzip圧縮しておく
            var connection = _client.ApiConnection($"/api/download_licenses/{licenseId}/optimized_download", null, headers, timeout);
            connection.OnDownloadProgressChanged = val =>
            {
                onProgress?.Invoke(val);
            };
            connection.GetAsync(response =>
            {
                onSuccess?.Invoke(response.Data);
            }, error =>
            {
                // Errors take the same conversion path as every other callback method in this
                // class.
                onError?.Invoke(ConvertErrorResponse(error.Response));
            });
        }
        
        /// <summary>
        /// ダウンロードライセンスの取得
        /// </summary>
        /// <param name="licenseId">ダウンロードライセンスID</param>
        /// <returns>出力モデル</returns>
        /// <exception cref="ApiAccessException"/>
        /// <exception cref="HttpRequestException"/>
        public async Task<DownloadLicense> GetDownloadLicensesAsync(string licenseId) {
            // Empty parameters again; the ID is carried only in the URL.
            var httpParam = new HttpParam();

            var response = await _client.ApiConnection($"/api/download_licenses/{licenseId}", httpParam)
                .GetAsync().ConfigureAwait(false);
            // ConvertApiResponse turns the response into the typed wrapper, and only its data is
            // returned.
            return ConvertApiResponse<DownloadLicense>(response).data;
        }

        /// <summary>
        /// Multiply API for 認証不要の通常ダウンロード
        /// </summary>
        /// <param name="licenseId">ダウンロードライセンスID</param>
        /// <param name="onProgress">進捗報告用コールバック</param>
        public async Task<byte[]> GetDownloadLicensesDownloadAsync(string licenseId,
            int timeout, Action<float> onProgress) {
            var headers = new Dictionary<string, string> {
                {"Accept-Encoding", "gzip"}
            };

            // バイナリデータの転送が発生するので、転送量削減のためにgzip圧縮しておく
            var connection =
                _client.ApiConnection($"/api/download_licenses/{licenseId}/download", null, headers, timeout);
            connection.OnDownloadProgressChanged = val => { onProgress?.Invoke(val); };
            // Any failure from GetAsync surfaces as an exception from this await, with no
            // conversion or retry.
            var response = await connection.GetAsync().ConfigureAwait(false);
            return response.Data;
        }

        /// <summary>
        /// Multiply API for 認証不要の通常ダウンロード
        /// </summary>
        /// <param name="licenseId">ダウンロードライセンスID</param>
        /// <param name="onProgress">進捗報告用コールバック</param>
        public async Task<byte[]> GetDownloadLicensesDownloadAsync(string licenseId, Action<float> onProgress) {
            // Delegates with the 300-second default timeout.
            return await GetDownloadLicensesDownloadAsync(licenseId, 300, onProgress).ConfigureAwait(false);
        }
        
        /// <summary>
        /// Multiply API for 認証不要の最適化済みダウンロード
        /// </summary>
        /// <param name="licenseId">ダウンロードライセンスID</param>
        /// <param name="onProgress">進捗報告用コールバック</param>
        public async Task<byte[]> GetDownloadLicensesOptimizedDownloadAsync(string licenseId, int timeout, Action<float> onProgress)
        {
            var headers = new Dictionary<string, string>
            {
                {"Accept-Encoding", "gzip"}
            };
 
            // バイナリデータの転送が発生するので、転送量削減のためにgzip圧縮しておく
            var connection = _client.ApiConnection($"/api/download_licenses/{licenseId}/optimized_download", null, headers, timeout);
            connection.OnDownloadProgressChanged = val =>
            {
                onProgress?.Invoke(val);
            };
            // As in the plain async download, the progress handler is wired up before the await
            // starts the transfer.
            var response = await connection.GetAsync().ConfigureAwait(false);
            return response.Data;
        }
        
        /// <summary>
        /// Multiply API for 認証不要の最適化済みダウンロード
        /// </summary>
        /// <param name="licenseId">ダウンロードライセンスID</param>
        /// <param name="onProgress">進捗報告用コールバック</param>
        public async Task<byte[]> GetDownloadLicensesOptimizedDownloadAsync(string licenseId, Action<float> onProgress)
        {
            // Delegates with the 300-second default timeout.
            return await GetDownloadLicensesOptimizedDownloadAsync(licenseId, 300, onProgress).ConfigureAwait(false);
        }
    }
}
