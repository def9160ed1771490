/*
 * Defines the data, cell and view types of a reusable grid scroll that lists direct-message
 * sessions. Each data item holds one session; the cell copies that session's user and last message
 * into its UI elements, and selecting the cell opens the direct-message popup for that user. The
 * view only ties the cell and data types together and adds no members.
 */
using Delta.Network.Container;
using Delta.Ui.GameMenu;
using NORMEREL.ReuseScroll;
using UnityEngine.UI;
using UnityEngine;
using Delta.Core.Utility;

namespace Delta.Ui.GameMenu
{
    /// <summary>
    /// スクロールの中身が持つデータ
    /// </summary>
    public class DMLogGridScrollData : GridScrollData
    {
        public int id;
        /// <summary>
        /// Every cell method reads sessionUser through this without a null check, so it and its
        /// sessionUser must be set.
        /// </summary>
        public DirectMessageUserInfo sessionInfo;
    }

    /// <summary>
    /// スクロールの中身
    /// </summary>
    public class DMLogGridScrollCell : GridScrollCell<DMLogGridScrollData>
    {
        [SerializeField]
        private Image charaImage;
        [SerializeField]
        private Text charaName;
        [SerializeField]
        private Text charaUuid;
        [SerializeField]
        private Text date;
        [SerializeField]
        private Text bodyOf;
        [SerializeField]
        private Image onlineIcon;
        [SerializeField] UiColliderDirectMessage[] uicol;

        public void Awake()
        {
            // Passes the cell's own transform along with the serialized collider array.
            DMSwitch.InitUICollider(uicol, this.transform);
        }

        public void OnSelect()
        {
            PopupDirectMessage.Open(data.sessionInfo.sessionUser.name, data.sessionInfo.sessionUser.characterUuid, data.sessionInfo.sessionUser.isBlocked);
        }

        /// <summary>
        /// セルの中身を更新
        /// </summary>
        /// <param name="_index">セルのインデックス</param>
        /// <param name="_data">データクラスが入ってくる</param>
        public override void UpdateData(int _index, DMLogGridScrollData _data)
        {
            base.UpdateData(_index, _data);

            // Each UI reference is checked separately, so a cell prefab may leave any of them
            // unassigned.
            if (charaName != null)
            {
                charaName.text = _data.sessionInfo.sessionUser.name;
            }
            if (charaUuid != null)
            {
                charaUuid.text = _data.sessionInfo.sessionUser.characterUuid;
            }
            if (date != null)
            {
                var message = _data.sessionInfo.lastMessage;
                // A session with no last message shows an empty date.
                date.text = message != null ? DMSwitch.GetDisplayTime(message.sendTimestamp, message.elapsedTimestamp) : "";
            }
            if (bodyOf != null)
            {
                var message = _data.sessionInfo.lastMessage;
                // The message text goes through WordChecker.Replace before display; with no
                // message, the body is empty.
                bodyOf.text = message != null ? WordChecker.Replace(message.directMessageText) : "";
            }
        }
    }

    /// <summary>
    /// スクロールビュー
    /// </summary>
    public class DMLogGridScrollView : GridScrollView <DMLogGridScrollCell, DMLogGridScrollData>
    {
    }
}
