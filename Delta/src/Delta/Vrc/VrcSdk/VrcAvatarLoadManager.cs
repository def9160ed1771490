/*
 * Queues avatar load requests and passes them to a VrcAvatarLoader one at a time. StartLoad adds a
 * request to the queue, putting it at the front when its info has an image path. Each frame,
 * Update gives the head of the queue to the loader, with a fresh cancellation token, once the
 * loader reports it is idle. RetryLoad puts a failed request back at the end of the queue after a
 * delay, until the retry limit is exceeded. ClearLoadTask and OnDestroy empty the queue and cancel
 * the token that was handed out most recently.
 */
using Delta.Core.Utility;
using Delta.Network.Container;
using Delta.Network.WebRequest;
using System;
using System.Collections.Generic;
using System.Threading;
using UniRx.Async;
using UnityEngine;
using UnityEngine.Events;

namespace Delta.Vrc.VrcSdk
{
    public class VrcLoadContext
    {
        public VrcAvatarInfo VrcAvatarInfo = null;
        public AsyncBundleLoader.AsyncDelegate Delegate = null;
        public AsyncBundleCallbackContext Context = null;
        /// <summary>リトライ回数</summary>
        public int RetryCount = 0;
    }
    [RequireComponent(typeof(VrcAvatarLoader))]
    public class VrcAvatarLoadManager : SingletonMonoBehaviour<VrcAvatarLoadManager>
    {
        /// <summary>
        /// With a limit of 2, a request gets two retries; the third call to RetryLoad reports
        /// failure.
        /// </summary>
        private const int MaxRetryCount = 2; // 最大リトライ回数

        [SerializeField]
        public VrcAvatarLoader avatarLoader;

        /// <summary>
        /// アバター情報
        /// </summary>
        private List<VrcLoadContext> LoadDataList = new List<VrcLoadContext>();

        /// <summary>
        /// ロード中フラグ
        /// </summary>
        private bool isLoading;

        private CancellationTokenSource cancellationTokenSource;

        //破棄
        void OnDestroy()
        {
            //ロードタスククリア
            ClearLoadTask();
            //Mainスレッドキャンセル
            if(cancellationTokenSource != null)
            {
                cancellationTokenSource.Cancel();
                cancellationTokenSource.Dispose();
            }
        }

        /// <summary>
        /// アバターロードタスク追加
        /// </summary>
        /// <param name="vrcAvatarInfo"></param>
        /// <param name="delegate">[NULLOK]完了時委譲</param>
        public void StartLoad(VrcAvatarInfo vrcAvatarInfo,
            AsyncBundleLoader.AsyncDelegate @delegate = null,
            AsyncBundleCallbackContext context = null)
        {
            UnityEngine.Debug.Log("vrc load task add : " + vrcAvatarInfo.VrcId);
            VrcLoadContext vrcLoadContext = new VrcLoadContext()
            {
                VrcAvatarInfo = vrcAvatarInfo,
                Delegate = @delegate,
                Context = context,
                RetryCount = 0
            };
            //ダウンロード優先度が低い場合
            if (string.IsNullOrEmpty(vrcAvatarInfo.ImageFilePath))
            {
                LoadDataList.Add(vrcLoadContext);
            }
            else
            {
                // Requests with an image path go ahead of all queued entries. If A and then B both
                // have one, B is loaded before A.
                LoadDataList.Insert(0, vrcLoadContext);
            }
        }

        /// <summary>
        /// アバターロードタスク追加
        /// </summary>
        /// <param name="relationId"></param>
        public void StartLoad(string relationId,
            AsyncBundleLoader.AsyncDelegate @delegate = null,
            AsyncBundleCallbackContext context = null)
        {
            // The request is queued only when the container invokes this callback with the
            // looked-up info.
            VrcAvatarInfoContainer.GetVrcAvatarInfoByRelationId(relationId, (info) =>
            {
                StartLoad(info, @delegate, context);
            });
        }

        public void Update()
        {
            //ローダーの読み込みを設定
            if (isLoading && !avatarLoader.isLoading)
            {
                isLoading = false;
            }
            //チェック
            if (LoadDataList.Count == 0 || avatarLoader.isLoading)
            {
                return;
            }
            // A new source is created for each load, so a later Cancel reaches only the most
            // recently started load.
            cancellationTokenSource  = new CancellationTokenSource();
            //ロード
            avatarLoader.LoadAvatar(LoadDataList[0], cancellationTokenSource.Token);
            //終了したリクエスト削除
            LoadDataList.RemoveAt(0);

            //ロードフラグ
            isLoading = true;
        }

        /// <summary>
        /// ロードタスククリア
        /// </summary>
        public void ClearLoadTask()
        {
            LoadDataList.Clear();
            // Cancels the current load as well as dropping the pending ones; the source is not
            // disposed here, so Update can replace it later.
            cancellationTokenSource?.Cancel();
        }

        public async UniTaskVoid RetryLoad(VrcLoadContext vrcLoadContext)
        {
            // The count lives on the context, so it accumulates across repeated retries of the
            // same request.
            vrcLoadContext.RetryCount++;

            if (vrcLoadContext.RetryCount > MaxRetryCount)
            {
                vrcLoadContext.Delegate?.Invoke(false, null, null, true, true, null, vrcLoadContext.Context); // 失敗
                return;
            }

            // Waits 5 seconds on the Update loop; passing false means the delay follows
            // Time.timeScale.
            await UniTask.Delay(5000, false, PlayerLoopTiming.Update);

            // The retried request joins the back of the queue, behind requests that were queued
            // earlier.
            LoadDataList.Add(vrcLoadContext);
            Debug.Log("VrcAvatarLoadManager.RetryLoad." + "RetryCount:" + vrcLoadContext.RetryCount);
        }
    }
}
