/*
 * Controls a direct-message button. Awake binds it to open the message popup with the partner
 * fields that SetUserInfo fills in later, and SetUserInfo hides the whole object on the viewer's
 * own profile. Two static helpers serve message list cells: one wires their colliders to the
 * cell's selection handler, the other formats the send time.
 */
using System;
using UnityEngine;

using Delta.Ui.Common;

namespace Delta.Ui.GameMenu
{
    /// <summary>
    /// ダイレクトメッセージを開くボタン。プロフィールでは相手の情報を受けて、他のユーザーのときだけ出す
    /// </summary>
    public class DMSwitch : MonoBehaviour
    {
        /// <summary>
        /// 86,400 seconds.
        /// </summary>
        private const long SECONDS_OF_DAY = 24 * 60 * 60;

        [SerializeField] private UiColliderDirectMessage button = null;

        private string userName_ = "";
        private string characterUuid_ = "";
        private bool isBlocked_ = false;

        private void Awake()
        {
            if (button != null)
            {
                // The lambda reads the fields when pressed, so the values set by SetUserInfo after
                // Awake are the ones used.
                button.Callback = () => PopupDirectMessage.Open(userName_, characterUuid_, isBlocked_);
            }
        }

        /// <summary>
        /// 相手の情報を設定する。自分のプロフィールではボタンを出さない
        /// </summary>
        public void SetUserInfo(string name, string characterUuid, bool isOtherUser, bool isBlocked)
        {
            userName_ = name;
            characterUuid_ = characterUuid;
            isBlocked_ = isBlocked;
            // Hides this object, button included, when isOtherUser is false.
            gameObject.SetActive(isOtherUser);
        }

        /// <summary>
        /// 一覧のセルの当たり判定を、押したらそのセルの相手との会話を開くようにする
        /// </summary>
        public static void InitUICollider(UiColliderDirectMessage[] uicol, Transform cell)
        {
            if (uicol == null)
            {
                return;
            }
            foreach (var col in uicol)
            {
                if (col != null)
                {
                    col.ClearCallback();
                    // Each collider forwards to an OnSelect method on the cell's object.
                    // DontRequireReceiver keeps SendMessage from logging an error when no such
                    // method exists.
                    col.Callback = () => cell.SendMessage("OnSelect", SendMessageOptions.DontRequireReceiver);
                }
            }
        }

        /// <summary>
        /// 一覧に出す日時: 1日以内なら時刻、それより前なら日付
        /// </summary>
        public static string GetDisplayTime(long sendTimestamp, long elapsedTimestamp)
        {
            DateTime sendTime = DateTimeOffset.FromUnixTimeSeconds(sendTimestamp).LocalDateTime;
            // The elapsed seconds are passed in, not derived from sendTimestamp. Example: elapsed
            // 3600 shows the local time such as "14:05", while elapsed 86400 or more shows a date
            // such as "2020/01/31".
            return elapsedTimestamp < SECONDS_OF_DAY ? sendTime.ToString("HH:mm") : sendTime.ToString("yyyy/MM/dd");
        }
    }
}
