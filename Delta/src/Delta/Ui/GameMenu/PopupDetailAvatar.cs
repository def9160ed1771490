/*
 * Debug-style popup that lists the raw fields of an avatar record as plain text and runs an
 * optional caller callback when it is dismissed. Initialize must run first, since it both stores
 * the callback and fills the body text; CloseDetail then plays the cancel sound, fires the
 * callback and closes the popup.
 */
using Delta.Core.Language;
using Delta.Sound;
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;


namespace Delta.Ui.GameMenu
{
    /// <summary>
    /// ポップアップ（汎用）
    /// </summary>
    public class PopupDetailAvatar : Common.PopupBase
    {

        [SerializeField] private Text bodyText;
        private Action endCallback;

        public void Initialize(Network.Container.AvatarInfo info, Action endFunc = null)
        {

            // Stored for CloseDetail; a null value means nothing extra runs on close.
            endCallback = endFunc;
            string str_tmp = string.Empty;

            if (info != null)
            {
                // Builds one "name:value" line per field, for example "characterId:12", each
                // ending in a newline.
                str_tmp += string.Format("binaryId:{0}\n", info.binaryId);
                str_tmp += string.Format("characterId:{0}\n", info.characterId);
                str_tmp += string.Format("binaryCode:{0}\n", info.binaryCode);
                str_tmp += string.Format("binaryVersion:{0}\n", info.binaryVersion);
                str_tmp += string.Format("binaryName:{0}\n", info.binaryName);
                str_tmp += string.Format("binaryProfile:{0}\n", info.binaryProfile);
                str_tmp += string.Format("binaryHash:{0}\n", info.binaryHash);
                str_tmp += string.Format("binaryPath:{0}\n", info.binaryPath);
                str_tmp += string.Format("publicGrade:{0}\n", info.publicGrade);
                str_tmp += string.Format("publicStarted:{0}\n", info.publicStarted);
                str_tmp += string.Format("publicEnded:{0}\n", info.publicEnded);
                str_tmp += string.Format("tradePrice:{0}\n", info.tradePrice);
                str_tmp += string.Format("tradeStarted:{0}\n", info.tradeStarted);
                str_tmp += string.Format("tradeEnded:{0}\n", info.tradeEnded);
                str_tmp += string.Format("created:{0}\n", info.created);
                str_tmp += string.Format("modified:{0}\n", info.modified);
            }

            // A null info leaves the body empty instead of failing.
            bodyText.text = str_tmp;
        }


        public void CloseDetail()
        {
            IWAudioManager.Instance.PlaySound("se_common_cancel");

            // The callback runs before Close, while the popup is still open.
            if (endCallback != null)
            {
                endCallback();
            }

            Close();
        }
    }
}
