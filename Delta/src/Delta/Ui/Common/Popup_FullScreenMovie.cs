/*
 * Plays a video full screen inside a popup and closes when the clip ends or the OK button is
 * pressed. Initialize adds and starts a VideoPlayer that reads from a file URL, stores the OK and
 * after-close actions and can hide the OK button. Update copies the player's texture into the
 * RawImage every frame once the player is prepared. EnterAction binds the OK button to Decision,
 * which runs the OK action before closing.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using Delta.Core.Language;
using Delta.Core.Utility;

using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;

namespace Delta.Ui.Common
{
    public class Popup_FullScreenMovie : PopupBase
    {
        private VideoPlayer videoPlayer_;

        /// <summary>
        /// Not touched until Update finds a prepared player; from then on it is enabled and shows
        /// the video texture.
        /// </summary>
        public RawImage Replace;
        //Updateの管理をするdelegate
        public Action<bool> OnUpdate;

        [SerializeField]
        private UiColliderCallbacker callbacker;

        //OKボタンを押した時に消える関数
        private Action onOkFunc;

        /// <summary>
        /// Localize 使用テキストクラス
        /// </summary>
        [SerializeField]
        [EnumNamedArray(typeof(LocalizeTextLabel.TEXT_UI_POPUPFULLSCREENMOVIE))]
        private Text[] localizeTexts;

        /// <summary>
        /// 初期化
        /// </summary>
        /// <param name="onOk	"> OKが押された時に起動する処理です。</param>
        /// <param name="afterClose"> ウィンドウを閉じた時に起動する処理です。</param>
        /// <param name="buttonActive"> memo_show用のOKボタンが存在しない引数です。</param>
        public void Initialize(Action onOk = null, Action afterClose = null, bool buttonActive = true)
        {
            // Text取得 / Text設定
            LocalizeTextManager.Instance.SetUITexts(
                transform,
                localizeTexts,
                System.Enum.GetNames(typeof(LocalizeTextLabel.TEXT_UI_POPUPFULLSCREENMOVIE))
                );

            // A new VideoPlayer is added on each Initialize call. The player is started once it
            // is set up.
            videoPlayer_ = gameObject.AddComponent<VideoPlayer>();
            videoPlayer_.source = VideoSource.Url;
            videoPlayer_.url = "file://C:/Users/devuser/AppData/LocalLow/mono/IWDev/WorldAssetsusr_b710242c-70ba-4418-a16a-a43e73f3002b/Assets/DelMovie/砂の惑星_144p.mp4";
            videoPlayer_.playOnAwake = false;
            videoPlayer_.isLooping = false;
            videoPlayer_.waitForFirstFrame = true;
            videoPlayer_.renderMode = VideoRenderMode.RenderTexture;
            videoPlayer_.aspectRatio = VideoAspectRatio.FitInside;
            // With isLooping false this event marks the end of the clip, and OnLoopPointReached
            // closes the popup without running the OK action.
            videoPlayer_.loopPointReached += OnLoopPointReached;
            videoPlayer_.Play();

            //渡された処理を保持する
            onOkFunc = onOk;
            afterCloseAnimationCallback = afterClose;

            //okボタンを表示しないかどうかの設定
            if (!buttonActive)
            {
                //渡された真偽値がfalseなら、OKボタンを非表示にする。
                callbacker.gameObject.SetActive(false);
            }
        }
        /// <summary>
        /// 動画のテクスチャを表示する
        /// </summary>
        void Update()
        {
            // Reassigned every frame while the player is prepared; nothing here disables Replace
            // again.
            if (videoPlayer_ != null && videoPlayer_.isPrepared && Replace != null)
            {
                Replace.enabled = true;
                Replace.texture = videoPlayer_.texture;
            }
        }

        //決定ボタンが押された時に起動する処理
        public void Decision()
        {
            //渡された関数があれば実行する
            onOkFunc?.Invoke();

            //ポップアップを消す
            Close();
        }

        //同時に呼ばれるコルーチン処理
        protected override IEnumerator EnterAction()
        {
            //OKボタンに関数をセットして、OKボタンを押すと反応させます。
            callbacker.Callback = Decision;

            yield return base.EnterAction();
        }

        protected override IEnumerator LeaveAction()
        {
            yield return base.LeaveAction();
        }

        private void OnLoopPointReached(VideoPlayer vp)
        {
            Close();
        }
    }
}
