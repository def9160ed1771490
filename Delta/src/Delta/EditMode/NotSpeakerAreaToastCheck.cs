/*
 * Lets a not-speaker area show one localized toast within a short window after it is armed.
 * Initialize arms it for 0.25 s, and Update counts down with frame time, disarming at zero or
 * below. HitNotSpeakerArea and ExitNotSpeakerArea show a 3.5 s toast only while armed and then
 * disarm, so each arming yields at most one toast.
 */
using UnityEngine;
using Delta.Core.Utility;
using Delta.Ui.Common;
using Delta.Core.Language;

namespace Delta.EditMode
{
    public class NotSpeakerAreaToastCheck : MonoBehaviour
    {
        [Header("トーストメッセージ表示可能時間")]
        [SerializeField] private float toastMessageCntTime = toastMessageCheckTime;

        private static readonly float toastMessageActiveTime = 3.5f;

        private static readonly float toastMessageCheckTime = 0.25f;
        
        [Header("スクリプトの有効フラグ")]
        [SerializeField] private bool scriptFlag = false;

        //ボタンなどの初期化
        public void Initialize()
        {
            scriptFlag = true;
            // Re-arming resets the countdown rather than adding to it.
            toastMessageCntTime = toastMessageCheckTime;
        }

        //表示停止
        public void CheckClose()
        {
            scriptFlag = false;
            toastMessageCntTime = 0f;
        }

        void Update()
        {
            //有効状態でないなら早期リターン
            if (!scriptFlag)
            {
                return;
            }

            // At 60 fps the 0.25 s window lasts about 15 frames.
            toastMessageCntTime -= Time.deltaTime;

            //もしカウントが0以下になったら無効化
            if(toastMessageCntTime <= 0f)
            {
                scriptFlag = false;
            }
        }

        /// <summary>
        /// プレイヤーが発言禁止エリアに衝突時呼び出される関数
        /// </summary>
        public void HitNotSpeakerArea()
        {
            //有効状態出ないなら早期リターン
            if (!scriptFlag)
            {
                return;
            }

            SingletonMonoBehaviour<ToastMessageManager>.Instance.Show(Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_notspeakerareatoastcheck_1_1"), toastMessageActiveTime);
            // Disarming right after showing keeps repeated calls from stacking toasts.
            CheckClose();
        }

        /// <summary>
        /// プレイヤーが発言禁止エリアから抜け出した際呼び出される関数
        /// </summary>
        public void ExitNotSpeakerArea()
        {
            //有効状態出ないなら早期リターン
            if(!scriptFlag)
            {
                return;
            }

            SingletonMonoBehaviour<ToastMessageManager>.Instance.Show(Singleton<ApplicationLanguage>.Instance.Localiz.GetUIText("text_ui_custom_notspeakerareatoastcheck_1_2"), toastMessageActiveTime);
            CheckClose();
        }
    }
}
