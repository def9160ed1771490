/*
 * Shows full-screen content driven by a DocumentFileOperation component, with an OK button.
 * Initialize sets the localized labels, hands the bank id to that component, stores the OK and
 * after-close actions and can hide the OK button. EnterAction binds the button to Decision, which
 * runs the OK action and then closes.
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
    public class Popup_FullScreenTexture : PopupBase
    {
        public Image Replace;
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
        [EnumNamedArray(typeof(LocalizeTextLabel.TEXT_UI_POPUPFULLSCREENTEXTURE))]
        private Text[] localizeTexts;

        //生成内容を保持するテキスト
        [SerializeField]
        private DocumentFileOperation docFileOperation;
        /// <summary>
        /// 初期化
        /// </summary>
        /// <param name="onOk	"> OKが押された時に起動する処理です。</param>
        /// <param name="afterClose"> ウィンドウを閉じた時に起動する処理です。</param>
        /// <param name="buttonActive"> memo_show用のOKボタンが存在しない引数です。</param>
        public void Initialize(int bankId, Action onOk = null, Action afterClose = null, bool buttonActive = true)
        {
            // Text取得 / Text設定
            LocalizeTextManager.Instance.SetUITexts(
                transform,
                localizeTexts,
                System.Enum.GetNames(typeof(LocalizeTextLabel.TEXT_UI_POPUPFULLSCREENTEXTURE))
                );
            // Only the id is set here; what is shown for it is left to docFileOperation.
            docFileOperation.bankId_ = bankId;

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

        /// <summary>
        /// Adds nothing to the base leave sequence.
        /// </summary>
        protected override IEnumerator LeaveAction()
        {
            yield return base.LeaveAction();
        }
    }
}
