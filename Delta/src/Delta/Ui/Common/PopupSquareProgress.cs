/*
 * A progress popup with a title, body text and an optional cancel button. Initialize sets the
 * texts, stores the cancel action and puts the after-close action into the inherited
 * afterCloseAnimationCallback. OnClickedCancel runs the cancel action and then closes.
 */
using System;

using UnityEngine;
using UnityEngine.UI;

namespace Delta.Ui.Common
{
    public class PopupSquareProgress : PopupBase
    {
        [SerializeField]
        private UiColliderCallbacker callbackerCancel = null;
        [SerializeField]
        private Text titleText = null;
        [SerializeField]
        private Text bodyText = null;

        //キャンセルボタンを押した時に実行する関数
        private Action onCancelFunc = null;


        // 初期化処理
        // title        ポップアップのタイトル
        // body         ポップアップ本文テキスト
        // isCloseDisp  CloseButtonの表示を切り替えるかの真偽値
        // onCancel     CancelButtonが押された時に実行される関数
        // afterClose   画面が消えた時に実行する関数
        public void Initialize(string title, string body, bool isCloseDisp = true, Action onCancel = null, Action afterClose = null)
        {
            // A null, empty or whitespace title or body leaves the text already in the prefab.
            if (!string.IsNullOrWhiteSpace(title))
            {
                titleText.text = title;
            }

            if (!string.IsNullOrWhiteSpace(body))
            {
                bodyText.text = body;
            }

            onCancelFunc = onCancel;
            afterCloseAnimationCallback = afterClose;

            callbackerCancel.gameObject.SetActive(isCloseDisp);
        }

        // プログレスウィンドウをキャンセルする。
        public void OnClickedCancel()
        {
            // The cancel action runs before Close is called.
            onCancelFunc?.Invoke();

            Close();
        }
    }

}
