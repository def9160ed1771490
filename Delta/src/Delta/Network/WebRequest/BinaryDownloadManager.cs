using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Networking;
using Delta.Network.Container;

namespace Delta.Network.WebRequest
{
    /// <summary>
    /// バイナリ(アバター・ワールドなど)のダウンロード(binary/download)
    /// Each call is its own request, outside WebRequestManager's queue; the task gives the
    /// downloaded bytes, or null when the request failed or timed out.
    /// </summary>
    public static class BinaryDownloadManager
    {
        public const string API = "binary/download";

        /// <param name="category">Constant.CategoryId の値</param>
        /// <param name="device">端末の種類</param>
        /// <param name="binaryId">バイナリID</param>
        /// <param name="versionId">バージョン</param>
        /// <param name="timeout">タイムアウト(秒)</param>
        public static Task<byte[]> StartGetRequest(int category, int device, string binaryId, int versionId, int timeout)
        {
            return Send(API, BinaryDownloadContainer.GetRequestData(category, device, binaryId, versionId), timeout, null);
        }

        /// <summary>
        /// 進捗を loader のローディング表示に出しながらダウンロードする
        /// </summary>
        public static Task<byte[]> StartGetRequestWithProgress(int category, int device, string binaryId, int versionId, AsyncBundleLoader loader, int timeout)
        {
            return Send(API, BinaryDownloadContainer.GetRequestData(category, device, binaryId, versionId), timeout, loader);
        }

        /// <summary>
        /// フォームを api に送り、受信したバイナリを返す(失敗なら null)
        /// </summary>
        internal static Task<byte[]> Send(string api, WWWForm form, int timeout, AsyncBundleLoader loader)
        {
            var tcs = new TaskCompletionSource<byte[]>();
            var request = UnityWebRequest.Post(WebRequestManager.URL + api, form);
            request.timeout = timeout;

            WebRequestProgressNotifier notifier = null;
            if (loader != null)
            {
                notifier = new WebRequestProgressNotifier(request);
                loader.AddNotifier(notifier);
            }

            request.SendWebRequest().completed += (operation) =>
            {
                byte[] result = null;
                if (request.result == UnityWebRequest.Result.Success)
                {
                    result = request.downloadHandler.data;
                }
                else
                {
                    Debug.LogWarning("download " + api + " failed: " + request.responseCode + " " + request.error);
                }
                notifier?.Finish();
                request.Dispose();
                tcs.SetResult(result);
            };
            return tcs.Task;
        }
    }
}
