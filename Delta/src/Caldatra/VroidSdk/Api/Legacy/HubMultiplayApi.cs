/*
 * A static front end over a single set of multiplay download-license calls, kept in two static
 * fields. The Client overload of Initialize builds a MultiplayApi and stores that one object in
 * both fields, because MultiplayApi derives from UnAuthorizedMultiplayApi. The UnAuthorizedClient
 * overload fills only the unauthorized field. Each forwarding method checks its own field and
 * throws UnInitializedApiException when it is null, so an Initialize call must come first. Both
 * Initialize overloads also hand the created API and the config to
 * HubMultiplayModelDeserializer.Instance.
 */
using System;
using Caldatra.VroidSdk.Api.DataModel;
using Caldatra.VroidSdk.Oauth;

namespace Caldatra.VroidSdk.Api.Legacy
{
    [Obsolete("HubMultiplayApi is deprecated. Please use MultiplayApi or UnAuthorizedMultiplayApi")]
    public class HubMultiplayApi
    {
        private static MultiplayApi s_multiplayApi;
        private static UnAuthorizedMultiplayApi s_unauthorizedMultiplayApi;

        /// <summary>
        /// 初期化
        /// </summary>
        /// <param name="client">認証付きクライアント</param>
        public static void Initialize(Client client, ISdkConfig config)
        {
            s_multiplayApi = new MultiplayApi(client);
            // The same instance now serves both the authenticated license issue and the download
            // calls, so downloads after this overload go through the signed-in client.
            s_unauthorizedMultiplayApi = s_multiplayApi;

            HubMultiplayModelDeserializer.Instance.Initialize(s_multiplayApi, config);
        }

        /// <summary>
        /// 初期化
        /// </summary>
        /// <param name="client">認証なしクライアント</param>
        public static void Initialize(UnAuthorizedClient client, ISdkConfig config)
        {
            // s_multiplayApi is left as it was, so PostDownloadLicenseMultiplay still throws after
            // this overload unless the Client overload ran at some earlier point.
            s_unauthorizedMultiplayApi = new UnAuthorizedMultiplayApi(client);
            
            HubMultiplayModelDeserializer.Instance.Initialize(s_unauthorizedMultiplayApi, config);
        }

        public static void PostDownloadLicenseMultiplay(string characterModelId, Action<DownloadLicense> onSuccess, Action<ApiErrorFormat> onError) {
            // Only the Client overload of Initialize sets this field, so an unauthorized-only
            // setup fails here rather than inside the request.
            if (s_multiplayApi == null) {
                throw new UnInitializedApiException("s_multiplayApi is not initialized");
            }
            s_multiplayApi.PostDownloadLicenses(characterModelId, onSuccess, onError);
        }
        
        
        /// <summary>
        /// ダウンロードライセンス取得
        /// </summary>
        /// <param name="licenseId">ダウンロードライセンスID</param>
        /// <param name="onSuccess">成功時コールバック</param>
        /// <param name="onError">失敗時コールバック（レスポンスのステータスコードが2xx以外）</param>
        public static void GetDownloadLicense(string licenseId, Action<DownloadLicense> onSuccess, Action<ApiErrorFormat> onError) {
            if (s_unauthorizedMultiplayApi == null) {
                throw new UnInitializedApiException("s_unauthorizedMultiplayApi is not initialized");
            }
            s_unauthorizedMultiplayApi.GetDownloadLicenses(licenseId, onSuccess, onError);
        }

        /// <summary>
        /// ダウンロードライセンスの通常ダウンロード
        /// </summary>
        /// <param name="licenseId">ダウンロードライセンスID</param>
        /// <param name="onProgress">進捗報告用コールバック</param>
        /// <param name="onSuccess">成功時コールバック</param>
        /// <param name="onError">失敗時コールバック（レスポンスのステータスコードが2xx以外）</param>
        public static void GetDownloadLicenseDownload(string licenseId, Action<byte[]> onSuccess, Action<float> onProgress, Action<ApiErrorFormat> onError) {
            // Without a timeout argument, the wrapped API applies its own default of 300 seconds.
            if (s_unauthorizedMultiplayApi == null) {
                throw new UnInitializedApiException("s_unauthorizedMultiplayApi is not initialized");
            }
            s_unauthorizedMultiplayApi.GetDownloadLicensesDownload(licenseId, onSuccess, onProgress, onError);
        }

        /// <summary>
        /// The timeout, in seconds, is passed through unchanged to the connection.
        /// </summary>
        public static void GetDownloadLicenseDownload(string licenseId, int timeout, Action<byte[]> onSuccess,
            Action<float> onProgress, Action<ApiErrorFormat> onError) {
            if (s_unauthorizedMultiplayApi == null) {
                throw new UnInitializedApiException("s_unauthorizedMultiplayApi is not initialized");
            }

            s_unauthorizedMultiplayApi.GetDownloadLicensesDownload(licenseId, timeout, onSuccess, onProgress, onError);
        }
    }
}
