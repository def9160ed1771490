/*
 * Adds the one call that needs a signed-in Client: issuing, by POST, a multiplay download license
 * for a character model. All of the unauthenticated license and download calls are inherited. The
 * callback form hands OnHttpRequestFailed a delegate that runs the whole request again. The Task
 * form adapts ResponseUtil.OnHttpRequestFailed to a TaskCompletionSource, awaits it, and then
 * posts one more time.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using Caldatra.VroidSdk.Api.DataModel;
using Caldatra.VroidSdk.Networking;
using Caldatra.VroidSdk.Networking.Connections;
using Caldatra.VroidSdk.Oauth;
using Caldatra.VroidSdk.Oauth.DataModel;
using Caldatra.VroidSdk.Utility;

namespace Caldatra.VroidSdk.Api
{
    public sealed class MultiplayApi : UnAuthorizedMultiplayApi, IDownloadLicensePublishable
    {
        /// <summary>
        /// The constructor takes only a Client, so every inherited call also goes out
        /// authenticated.
        /// </summary>
        public MultiplayApi(Client client) : base(client)
        {
        }

        /// <summary>
        /// Multiply API forの認証付きダウンロードライセンス発行。2回目以降は発行済みライセンスが返される。(認証付きユーザーのみ利用可能)
        /// </summary>
        /// <param name="characterModelId">ダウンロードライセンスを発行するアバター識別子</param>
        /// <param name="onSuccess">成功時コールバック</param>
        /// <param name="onError">失敗時コールバック（レスポンスのステータスコードが2xx以外）</param>
        public void PostDownloadLicenses(string characterModelId, Action<DownloadLicense> onSuccess, Action<ApiErrorFormat> onError)
        {
            var httpParam = new HttpParam();
            httpParam.AddField("character_model_id", characterModelId);

            _client.ApiConnection($"/api/download_licenses/multiplay", httpParam).PostAsync(response =>
            {
                OnSuccessCallback(response, onSuccess, onError);
            }, OnHttpRequestFailed(_ =>
            {
                // This re-runs the whole method with the same arguments and sets no limit here, so
                // each time the failure handler calls back, another POST is sent.
                PostDownloadLicenses(characterModelId, onSuccess, onError);
            }, onError));
        }

        public async Task<DownloadLicense> PostDownloadLicensesAsync(string characterModelId)
        {
            var httpParam = new HttpParam();
            httpParam.AddField("character_model_id", characterModelId);

            IHttpResponse response;
            try
            {
                response = await _client.ApiConnection($"/api/download_licenses/multiplay", httpParam).PostAsync().ConfigureAwait(false);
            }
            catch (HttpRequestFailedException e)
            {
                // This turns the callback-style failure handler into an awaitable task: success
                // completes it with an Account, and a refresh error becomes an
                // HttpRequestException that is thrown at the await below.
                var refreshCodeSource = new TaskCompletionSource<Account>();
                ResponseUtil.OnHttpRequestFailed(_client, refreshCodeSource.SetResult,
                    refreshError =>
                    {
                        refreshCodeSource.SetException(new HttpRequestException(refreshError.message));
                    }).Invoke(e);
                await refreshCodeSource.Task.ConfigureAwait(false);
                // The retry builds a new parameter set holding the same field. It sits outside the
                // try, so a second failure reaches the caller as an exception.
                var retryParam = new HttpParam();
                retryParam.AddField("character_model_id", characterModelId);
                response = await _client.ApiConnection($"/api/download_licenses/multiplay", retryParam).PostAsync().ConfigureAwait(false);
            }
            // The JSON body is parsed here with JsonUtil, and only its data member is returned.
            return JsonUtil.Deserialize<ApiResponseTemplate<DownloadLicense>>(response.Text).data;
        }
    }
}
