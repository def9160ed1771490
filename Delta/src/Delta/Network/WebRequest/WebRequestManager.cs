/*
 * Runs the app's API calls through one queue, builds the server address from settings, and sends
 * each request only after the one before it has finished. StartRequest and StartGetRequest append
 * to the list and start the SendRequests coroutine when it is not already running. The coroutine
 * sends the head, waits, and hands the result to Succeed or Fail. Succeed drops the head and runs
 * the success callback. Fail leaves the head in place, stops the loop and calls the failure
 * handler, which must later call FailedNextRequest or ClearRequests.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using Delta.Core.Utility;
using Delta.Network.Container;
using Delta.Ui.Common;

namespace Delta.Network.WebRequest
{
    /// <summary>
    /// APIへのリクエスト管理クラス
    /// Requests are sent one at a time in the order they were started, so JsonText and Bytes hold
    /// the answer of the request whose callback is running. A failed request stays at the head of
    /// the queue until the failure handler calls FailedNextRequest (skip it and go on) or
    /// ClearRequests (drop everything).
    /// </summary>
    public class WebRequestManager : SingletonMonoBehaviour<WebRequestManager>
    {
        /// <summary>接続先</summary>
        public enum ConnectURLtype
        {
            Release,
            Test01,
            ODev04,
            ODev10,
            Review,
            ReviewTest,
        }

        /// <summary>受信データの種類</summary>
        public enum ReceiveType
        {
            Json,
            Byte,
        }

        /// <summary>
        /// 接続先ごとのサーバー(ホストとパス)の設定名。値は環境変数から読み、無ければ DELTA_SERVER を使う
        /// The server of each connection type is a setting (host and path, for example
        /// 127.0.0.1:8080/api/), never a fixed host.
        /// </summary>
        private static readonly Dictionary<ConnectURLtype, string> ServerSettingNames = new Dictionary<ConnectURLtype, string>
        {
            { ConnectURLtype.Release, "DELTA_SERVER_RELEASE" },
            { ConnectURLtype.Test01, "DELTA_SERVER_TEST01" },
            { ConnectURLtype.ODev04, "DELTA_SERVER_ODEV04" },
            { ConnectURLtype.ODev10, "DELTA_SERVER_ODEV10" },
            { ConnectURLtype.Review, "DELTA_SERVER_REVIEW" },
            { ConnectURLtype.ReviewTest, "DELTA_SERVER_REVIEWTEST" },
        };

        /// <summary>どの接続先にも設定が無いときの設定名</summary>
        private const string DefaultServerSettingName = "DELTA_SERVER";

        /// <summary>接続先</summary>
        public static ConnectURLtype URLtype = ConnectURLtype.Release;

        /// <summary>https で接続するか</summary>
        public static bool SSLEnabled = true;

        /// <summary>レビューサーバーのURL(SetReviewUrlで設定)</summary>
        private static string reviewURL = null;

        /// <summary>公開リソースサーバーのURL(SetResourceURLで設定)</summary>
        private static string resourceURL = null;

        /// <summary>
        /// APIのベースURL(末尾は /)
        /// </summary>
        public static string URL
        {
            get
            {
                // A review URL only counts while the target is Review or ReviewTest and the URL is
                // not empty; otherwise the target's own setting is used.
                if ((URLtype == ConnectURLtype.Review || URLtype == ConnectURLtype.ReviewTest) && !string.IsNullOrEmpty(reviewURL))
                {
                    return reviewURL;
                }

                // Every ConnectURLtype has an entry, so this lookup does not miss. An unset
                // variable falls back to DELTA_SERVER, and if that is unset too, URL is the empty
                // string.
                var server = Environment.GetEnvironmentVariable(ServerSettingNames[URLtype]);
                if (string.IsNullOrEmpty(server))
                {
                    server = Environment.GetEnvironmentVariable(DefaultServerSettingName) ?? "";
                }
                return WithScheme(server);
            }
        }

        /// <summary>
        /// 審査中のバージョンではレビューサーバーに接続する
        /// </summary>
        public static void SetReviewUrl(string url)
        {
            // Release and Review switch to Review, while Test01, ODev04, ODev10 and ReviewTest
            // switch to ReviewTest, so the split between release and test targets is kept.
            URLtype = (URLtype == ConnectURLtype.Release || URLtype == ConnectURLtype.Review) ? ConnectURLtype.Review : ConnectURLtype.ReviewTest;
            reviewURL = WithScheme(url);
        }

        /// <summary>
        /// 公開リソースサーバーのURLを設定する
        /// </summary>
        public static void SetResourceURL(string url)
        {
            resourceURL = WithScheme(url);
        }

        /// <summary>
        /// 公開リソースサーバーのURL。設定されていなければAPIのURL
        /// </summary>
        public static string GetResourceURL()
        {
            // Falls back to URL, so with no settings at all this is also the empty string.
            return string.IsNullOrEmpty(resourceURL) ? URL : resourceURL;
        }

        /// <summary>
        /// スキームが無ければ SSLEnabled に従って付け、末尾を / にする
        /// </summary>
        private static string WithScheme(string server)
        {
            if (string.IsNullOrEmpty(server)) return "";
            if (!server.Contains("://"))
            {
                server = (SSLEnabled ? "https://" : "http://") + server;
            }
            return server.EndsWith("/") ? server : server + "/";
        }

        /// <summary>
        /// 通信失敗時の標準処理: エラーを表示し、タイトルへ戻るときに残りのリクエストを破棄する
        /// </summary>
        public static void DefaultFailureHandling(int errCode, ErrorContainer container)
        {
            // Only the back-to-title button clears the queue; until then the failed request stays
            // at the head and nothing after it is sent.
            ErrorPopup.CreateTypeAPI(container != null ? container.errMsg : "", errCode)?.BackToTitleButtonSetting((title) =>
            {
                Instance.ClearRequests();
            });
        }

        /// <summary>リクエスト1件</summary>
        private class Request
        {
            public string api;
            /// <summary>GET で読む完全なURL(null なら api へ POST)</summary>
            public string url;
            public ReceiveType receiveType;
            public WWWForm form;
            public Action success;
            public Action<int, ErrorContainer> failure;
        }

        /// <summary>送信待ちのリクエスト(先頭が処理中)</summary>
        private readonly List<Request> requests = new List<Request>();

        /// <summary>先頭のリクエストが失敗して、FailedNextRequest か ClearRequests を待っている</summary>
        private bool isWaitingFailed = false;

        /// <summary>送信処理のコルーチンが動いているか</summary>
        private bool isRunning = false;

        /// <summary>最後に受信したJSON</summary>
        public string JsonText { get; private set; }

        /// <summary>最後に受信したバイナリ</summary>
        public byte[] Bytes { get; private set; }

        /// <summary>通信中か</summary>
        public bool NowLoading { get; set; }

        /// <summary>リクエストを出したオブジェクト(呼び出し側が設定し、コールバックで読む)</summary>
        public object requestObject;

        protected override void Awake()
        {
            base.Awake();
            // Kept across scene loads so queued requests and their callbacks survive a scene
            // change.
            DontDestroyOnLoad(this.gameObject);
        }

        /// <summary>
        /// リクエストを登録する。前のリクエストが終わってから送る
        /// </summary>
        /// <param name="api">APIのパス(URLからの相対)</param>
        /// <param name="receiveType">受信データの種類</param>
        /// <param name="form">送信データ</param>
        /// <param name="onSuccess">成功時(JsonText / Bytes を読む)</param>
        /// <param name="onError">失敗時。null なら DefaultFailureHandling</param>
        public void StartRequest(string api, ReceiveType receiveType, WWWForm form, Action onSuccess, Action<int, ErrorContainer> onError = null)
        {
            requests.Add(new Request
            {
                api = api,
                receiveType = receiveType,
                form = form,
                success = onSuccess,
                failure = onError ?? DefaultFailureHandling,
            });

            // If the queue is stopped on a failure, the new coroutine ends at once and the request
            // waits behind the failed one.
            if (!isRunning)
            {
                StartCoroutine(SendRequests());
            }
        }

        /// <summary>
        /// 完全なURLを GET するリクエストを登録する。結果は StartRequest の Json と同じく JsonText で読む
        /// </summary>
        public void StartGetRequest(string url, Action onSuccess, Action<int, ErrorContainer> onError = null)
        {
            requests.Add(new Request
            {
                url = url,
                receiveType = ReceiveType.Json,
                success = onSuccess,
                failure = onError ?? DefaultFailureHandling,
            });

            if (!isRunning)
            {
                StartCoroutine(SendRequests());
            }
        }

        /// <summary>
        /// 失敗したリクエストを飛ばして次に進む
        /// </summary>
        public void FailedNextRequest()
        {
            // Ignored unless a failure is pending, so calling it twice cannot remove a second
            // request that has not failed.
            if (!isWaitingFailed) return;
            isWaitingFailed = false;
            requests.RemoveAt(0);
            // When the failure handler calls this from inside Fail, the loop is still running and
            // simply goes on; a later call restarts the loop here.
            if (!isRunning && requests.Count > 0)
            {
                StartCoroutine(SendRequests());
            }
        }

        /// <summary>
        /// 送信待ちのリクエストを全て破棄する
        /// </summary>
        public void ClearRequests()
        {
            // The request being sent stays in flight, and when it returns SendRequests sees it is
            // no longer the head and drops its result.
            requests.Clear();
            isWaitingFailed = false;
            NowLoading = false;
        }

        /// <summary>
        /// 先頭から順に送信する。失敗したら止まる
        /// </summary>
        private IEnumerator SendRequests()
        {
            isRunning = true;
            while (requests.Count > 0 && !isWaitingFailed)
            {
                var request = requests[0];
                NowLoading = true;

                // A set url means a plain GET. Otherwise the form is posted to URL plus api with
                // leading slashes removed, so /user and user give the same address.
                using (var www = request.url != null ? UnityWebRequest.Get(request.url) : UnityWebRequest.Post(URL + request.api.TrimStart('/'), request.form))
                {
                    yield return www.SendWebRequest();

                    // ClearRequests が呼ばれていたら結果を捨てる
                    if (requests.Count == 0 || requests[0] != request)
                    {
                        // The continue goes straight to the loop test, which ends the coroutine on
                        // an empty queue or sends whatever was queued after the clear.
                        continue;
                    }

                    if (www.result != UnityWebRequest.Result.Success)
                    {
                        Fail(request, (int)www.responseCode, www.error);
                        continue;
                    }

                    if (request.receiveType == ReceiveType.Byte)
                    {
                        Bytes = www.downloadHandler.data;
                        Succeed(request);
                        continue;
                    }

                    // JsonText is set before parsing, so failure handlers can still read the raw
                    // reply.
                    JsonText = www.downloadHandler.text;
                    BaseResponse response;
                    try
                    {
                        response = JsonUtility.FromJson<BaseResponse>(JsonText);
                    }
                    catch (ArgumentException e)
                    {
                        Fail(request, (int)www.responseCode, e.Message);
                        continue;
                    }

                    // Success needs __bas.result to be exactly OK. A reply with __err passes on
                    // the server's own code and message, and anything else fails with the HTTP
                    // status code and an empty message.
                    if (response != null && response.__bas != null && response.__bas.result == "OK")
                    {
                        Succeed(request);
                    }
                    else if (response != null && response.__err != null)
                    {
                        Fail(request, response.__err);
                    }
                    else
                    {
                        Fail(request, (int)www.responseCode, "");
                    }
                }
            }
            NowLoading = false;
            isRunning = false;
        }

        private void Succeed(Request request)
        {
            // The head is removed before the callback runs, so a request queued or a ClearRequests
            // made inside the callback acts on the remaining queue, not on this finished request.
            requests.RemoveAt(0);
            request.success?.Invoke();
        }

        private void Fail(Request request, int errCode, string errMsg)
        {
            Fail(request, new ErrorContainer { errCode = errCode, errMsg = errMsg });
        }

        private void Fail(Request request, ErrorContainer error)
        {
            Debug.LogWarning("WebRequestManager: " + request.api + " failed " + error.errCode + " " + error.errMsg);
            // Set before the handler runs so the handler can call FailedNextRequest at once; the
            // loop test then sees the new value and either stops or goes on.
            isWaitingFailed = true;
            request.failure(error.errCode, error);
        }
    }
}
