/*
 * Each public method turns its arguments into form fields or a path segment, opens a connection
 * for one API path through the client given to the constructor, and sends it as GET or POST. A
 * reply goes to OnSuccessCallback with the caller's onSuccess and onError. A failure goes to
 * OnHttpRequestFailed, whose first callback calls the same method again with the same arguments,
 * so a retry builds a fresh HttpParam and connection from scratch. Beyond the client, no state is
 * kept between calls.
 */
using System;
using System.Collections.Generic;
using Caldatra.VroidSdk.Api.DataModel;
using Caldatra.VroidSdk.Api.Params;
using Caldatra.VroidSdk.Networking.Connections;
using Caldatra.VroidSdk.Oauth;

namespace Caldatra.VroidSdk.Api
{
    /// <summary>
    /// The platform's API for a signed-in account: its character models, hearts, model details and
    /// properties, artwork posting and download licenses. Failed requests go through the
    /// token-refresh retry.
    /// </summary>
    public class DefaultApi : UnAuthorizedMultiplayApi, IDownloadLicensePublishable
    {
        /// <summary>
        /// The Client goes to the base class, and the methods reach it as _client; this class keeps
        /// no fields of its own.
        /// </summary>
        public DefaultApi(Client client) : base(client)
        {
        }

        /// <summary>
        /// ダウンロードライセンスの発行
        /// </summary>
        public void PostDownloadLicenses(string characterModelId, Action<DownloadLicense> onSuccess, Action<ApiErrorFormat> onError)
        {
            // The license is asked for one model at a time, named by the character_model_id field.
            var httpParam = new HttpParam();
            httpParam.AddField("character_model_id", characterModelId);
            _client.ApiConnection("/api/download_licenses", httpParam)
                .PostAsync(response => { OnSuccessCallback(response, onSuccess, onError); }, OnHttpRequestFailed(_ =>
                {
                    // The retry callback ignores the value it is given (the discard parameter) and
                    // repeats the whole request with the original arguments and callbacks.
                    PostDownloadLicenses(characterModelId, onSuccess, onError);
                }, onError));
        }

        /// <summary>
        /// アカウントのキャラクターモデルの取得
        /// </summary>
        public void GetAccountCharacterModels(int count, Action<List<CharacterModel>, ApiLinksFormat> onSuccess, Action<ApiErrorFormat> onError)
        {
            var httpParam = new HttpParam();
            // The count is sent as its decimal text, so 20 becomes "20". It is not range-checked
            // here.
            httpParam.AddField("count", count.ToString());
            _client.ApiConnection("/api/account/character_models", httpParam)
                .GetAsync(response => { OnSuccessCallback(response, onSuccess, onError); }, OnHttpRequestFailed(_ =>
                {
                    GetAccountCharacterModels(count, onSuccess, onError);
                }, onError));
        }

        /// <summary>
        /// ハートしたキャラクターモデルの取得
        /// </summary>
        public void GetHearts(int count, Action<List<CharacterModel>, ApiLinksFormat> onSuccess, Action<ApiErrorFormat> onError)
        {
            // This follows the same pattern as the account models request, on the hearts path.
            var httpParam = new HttpParam();
            httpParam.AddField("count", count.ToString());
            _client.ApiConnection("/api/hearts", httpParam)
                .GetAsync(response => { OnSuccessCallback(response, onSuccess, onError); }, OnHttpRequestFailed(_ =>
                {
                    GetHearts(count, onSuccess, onError);
                }, onError));
        }

        /// <summary>
        /// キャラクターモデルの詳細の取得
        /// </summary>
        public void GetCharacterModels(string characterModelId, Action<CharacterModelDetail> onSuccess, Action<ApiErrorFormat> onError)
        {
            // The id is pasted into the path as given. For example, "abc" gives
            // /api/character_models/abc.
            _client.ApiConnection($"/api/character_models/{characterModelId}")
                .GetAsync(response => { OnSuccessCallback(response, onSuccess, onError); }, OnHttpRequestFailed(_ =>
                {
                    GetCharacterModels(characterModelId, onSuccess, onError);
                }, onError));
        }

        /// <summary>
        /// キャラクターモデルの属性(ポリゴン数など)の取得
        /// </summary>
        public void GetCharacterModelsProperty(string characterModelId, Action<CharacterModelProperty> onSuccess, Action<ApiErrorFormat> onError)
        {
            // This uses the same id-in-path form, with /optimized_property appended.
            _client.ApiConnection($"/api/character_models/{characterModelId}/optimized_property")
                .GetAsync(response => { OnSuccessCallback(response, onSuccess, onError); }, OnHttpRequestFailed(_ =>
                {
                    GetCharacterModelsProperty(characterModelId, onSuccess, onError);
                }, onError));
        }

        /// <summary>
        /// 複数のキャラクターモデルの属性をまとめて取得
        /// </summary>
        public void PostCharacterModelsOptimizedPropertiesBatch(List<string> characterModelIds, Action<List<CharacterModelProperty>> onSuccess, Action<ApiErrorFormat> onError)
        {
            var httpParam = new HttpParam();
            // Fields are indexed in list order, so ids ["a","b"] become character_model_ids[0]=a
            // and character_model_ids[1]=b. An empty list adds no fields.
            for (var i = 0; i < characterModelIds.Count; i++)
            {
                httpParam.AddField($"character_model_ids[{i}]", characterModelIds[i]);
            }
            _client.ApiConnection("/api/character_models/optimized_properties/batch", httpParam)
                .PostAsync(response => { OnSuccessCallback(response, onSuccess, onError); }, OnHttpRequestFailed(_ =>
                {
                    // The retry passes the same list instance, so the ids sent are whatever the
                    // list holds when the retry runs.
                    PostCharacterModelsOptimizedPropertiesBatch(characterModelIds, onSuccess, onError);
                }, onError));
        }

        /// <summary>
        /// 作品に使う画像のアップロード
        /// </summary>
        public void PostArtworkMediaImages(PostArtworkMediaImagesParams requestParams, Action<ArtworkMedium> onSuccess, Action<float> onProgress, Action<ApiErrorFormat> onError)
        {
            // The params object goes to ApiConnection as it is, instead of a freshly built
            // HttpParam.
            var connection = _client.ApiConnection("/api/artwork_media/images", requestParams);
            // The progress handler is attached before PostAsync. The wrapping lambda lets callers
            // pass a null onProgress.
            connection.OnUploadProgressChanged = val => { onProgress?.Invoke(val); };
            connection.PostAsync(response => { OnSuccessCallback(response, onSuccess, onError); }, OnHttpRequestFailed(_ =>
            {
                // A retry makes a new connection and attaches the progress handler again, so
                // onProgress also hears the second upload.
                PostArtworkMediaImages(requestParams, onSuccess, onProgress, onError);
            }, onError));
        }

        /// <summary>
        /// 作品の投稿
        /// </summary>
        public void PostArtworks(PostArtworksParams requestParams, Action<ArtworkDetail> onSuccess, Action<ApiErrorFormat> onError)
        {
            // The post parameters are passed straight through; a retry reuses the same object.
            _client.ApiConnection("/api/artworks", requestParams)
                .PostAsync(response => { OnSuccessCallback(response, onSuccess, onError); }, OnHttpRequestFailed(_ =>
                {
                    PostArtworks(requestParams, onSuccess, onError);
                }, onError));
        }
    }
}
