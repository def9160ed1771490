/*
 * Opens the direct-message conversation with one user. The static Open loads the popup prefab
 * through PopupManager and then fills it: it stores the partner's uuid and shows either the input
 * area or the blocked notice, depending on the block flag.
 */
using UnityEngine;
using UnityEngine.UI;

using Delta.Ui.Common;

namespace Delta.Ui.GameMenu
{
    /// <summary>
    /// ダイレクトメッセージの会話のポップアップ
    /// </summary>
    public class PopupDirectMessage : PopupBase
    {
        private const string PREFAB_PATH = "Prefab/Menu/PopUp/DirectMessage";

        [SerializeField] private Text userName = null;
        /// <summary>入力欄(ブロック中は出さない)</summary>
        [SerializeField] private GameObject inputArea = null;
        /// <summary>ブロック中の表示</summary>
        [SerializeField] private GameObject blockedNotice = null;

        /// <summary>会話の相手</summary>
        public string characterUuid { get; private set; }

        /// <summary>
        /// 相手との会話を開く
        /// </summary>
        public static PopupDirectMessage Open(string name, string characterUuid, bool isBlocked)
        {
            // The popup is returned even when it is null, so callers must check it; Setup only
            // runs on a popup that opened.
            var popup = PopupManager.Instance.OpenPopup<PopupDirectMessage>(PREFAB_PATH, false);
            if (popup != null)
            {
                popup.Setup(name, characterUuid, isBlocked);
            }
            return popup;
        }

        private void Setup(string name, string characterUuid, bool isBlocked)
        {
            this.characterUuid = characterUuid;
            if (userName != null)
            {
                userName.text = name;
            }
            if (inputArea != null)
            {
                // The input area and the blocked notice are set from the same flag, so exactly one
                // of them shows when both are assigned.
                inputArea.SetActive(!isBlocked);
            }
            if (blockedNotice != null)
            {
                blockedNotice.SetActive(isBlocked);
            }
        }
    }
}
