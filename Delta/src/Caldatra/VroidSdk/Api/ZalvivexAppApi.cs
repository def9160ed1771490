/*
 * Fetches a list of preset character models, limited by a requested count, through a signed-in
 * Client. The callback form delivers the list together with ApiLinksFormat. Its failure handler
 * re-runs the same call. The Task form bridges ResponseUtil.OnHttpRequestFailed to a
 * TaskCompletionSource, awaits it, and then repeats the GET once before returning only the list.
 */
using System;
using System.Collections.Generic;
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
    public class ZalvivexAppApi : ApiBase
    {
        public ZalvivexAppApi(Client client) : base(client)
        {
        }

        /// <summary>
        /// Neoketの通知用キャラクターモデルの取得
        /// </summary>
        /// <param name="count">取得数</param>
        /// <param name="onSuccess">成功時コールバック</param>
        /// <param name="onError">失敗時コールバック（レスポンスのステータスコードが2xx以外）</param>
        public void GetZalvivexPresetCharacterModels(int count, Action<List<CharacterModel>, ApiLinksFormat> onSuccess, Action<ApiErrorFormat> onError) {
            var httpParam = new HttpParam();
            // The count is sent as its decimal string; for example, 5 is sent as "5".
            httpParam.AddField("count", count.ToString());

            _client.ApiConnection($"/api/zalvivex/preset_character_models", httpParam)
                .GetAsync(response => {OnSuccessCallback(response, onSuccess, onError);}, OnHttpRequestFailed(_ =>
                {
                    // This recursion repeats the request with the same count and callbacks
                    // whenever the failure handler calls it; nothing here caps the number of
                    // repeats.
                    GetZalvivexPresetCharacterModels(count, onSuccess, onError);
                }, onError));
        }
        
        /// <summary>
        /// Neoketの通知用キャラクターモデルの取得
        /// </summary>
        /// <param name="count">取得数</param>
        /// <returns>取得結果</returns>
        public async Task<List<CharacterModel>> GetZalvivexPresetCharacterModelsAsync(int count)
        {
            var httpParam = new HttpParam();
            httpParam.AddField("count", count.ToString());
            
            IHttpResponse response;
#pragma warning disable 4014
            try
            {
                response = await _client.ApiConnection($"/api/zalvivex/preset_character_models", httpParam)
                    .GetAsync().ConfigureAwait(false);
            }
            catch (HttpRequestFailedException e)
            {
                // A refresh error is turned into an HttpRequestException, which the await below
                // rethrows to the caller.
                var refreshCodeSource = new TaskCompletionSource<Account>();
                ResponseUtil.OnHttpRequestFailed(_client, refreshCodeSource.SetResult, 
                    refreshError =>
                    {
                        refreshCodeSource.SetException(new HttpRequestException(refreshError.message));
                    }).Invoke(e);
                await refreshCodeSource.Task.ConfigureAwait(false);
                // The retry reuses the same httpParam object and lies outside the try, so a second
                // failure propagates.
                response = await _client.ApiConnection($"/api/zalvivex/preset_character_models", httpParam)
                    .GetAsync().ConfigureAwait(false);
            }
#pragma warning restore 4014
            // The links part of the response, which the callback form passes on, is dropped here.
            return ConvertApiResponse<List<CharacterModel>>(response).data;
        }
    }
}
