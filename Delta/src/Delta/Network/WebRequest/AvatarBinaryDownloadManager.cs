/*
 * Posts a form to the server's binary download endpoint and passes the response bytes to
 * BinaryDownloadContainer.GetResponse. StartRequest captures the caller's SynchronizationContext
 * and posts the request back onto it from a thread-pool task, so the UnityWebRequest runs on that
 * context. ExecuteRequestToGetTask turns the request's completed event into a Task through a
 * TaskCompletionSource.
 */
using Delta.Network.Container;
using System;
using System.Threading;
using System.Threading.Tasks;
using UniRx;
using UnityEngine;
using UnityEngine.Networking;

namespace Delta.Network.WebRequest
{
    public class AvatarBinaryDownloadManager : MonoBehaviour
    {
        public static async Task StartRequest(WWWForm data, byte[] bytedata)
        {
            SynchronizationContext context = SynchronizationContext.Current;

             // The returned task finishes once the work has been posted, not when the download
             // ends.
             await Task.Run(() =>
              {
                  context.Post(async (state) =>
                  {
                      BinaryDownloadContainer.GetResponse(await Post<byte[]>(data));

                  }, null);
              });
        }

        private static Task<byte[]> Post<Bytes>(WWWForm data)
        {
            return ProcessRequest<Bytes>(UnityWebRequest.Post(WebRequestManager.URL + "binary/download", data));
        }

        private static async Task<byte[]> ProcessRequest<Bytes>(UnityWebRequest req)
        {
            return await ExecuteRequestToGetTask(req);
        }

        private static Task<byte[]> ExecuteRequestToGetTask(UnityWebRequest req)
        {
            UnityWebRequestAsyncOperation coroutine = req.SendWebRequest();
            TaskCompletionSource<byte[]> tcs = new TaskCompletionSource<byte[]>();

            coroutine.completed += (e) =>
            {
                tcs.SetResult(req.downloadHandler.data);
            };
            return tcs.Task;
        }

    }

}
