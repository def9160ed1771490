using UnityEngine;
using UnityEngine.UI;
using Delta.Avatar;
using Delta.Core.Utility;
using Delta.Network.Container;
using Delta.Ui.Common;
using Delta.Ui.World;

namespace Delta.Ui.GameMenu
{
    /// <summary>
    /// ワールド(ルーム)詳細: name, description, thumbnail and join count of a room.
    /// </summary>
    public class WorldDetail : PopupBase
    {
        [SerializeField] private Text roomName;
        [SerializeField] private Text textDetail;
        [SerializeField] private Text roomJoinMember;
        [SerializeField] private Image thumbnailImage;
        [SerializeField] private GameObject[] buttonUI = new GameObject[0];
        [SerializeField] private GameObject closeButton;

        private RoomInfo roomInfo_;

        /// <summary>
        /// ルーム情報で初期化. A sprite from the caller's list is reused as the thumbnail.
        /// </summary>
        public void InitializeRoom(RoomInfo info, Image thumbnail = null)
        {
            roomInfo_ = info;
            if (info == null)
            {
                Debug.LogError("InitializeRoom() info Null");
                return;
            }
            if (roomName) roomName.text = info.roomName;
            if (textDetail) textDetail.text = info.roomProfile;
            if (roomJoinMember) roomJoinMember.text = info.roomJoinRealNum + "/" + info.roomJoinMaxNum;
            if (thumbnail && thumbnailImage)
            {
                thumbnailImage.sprite = thumbnail.sprite;
            }
        }

        /// <summary>ボタンUIの表示状態を設定する; the close button shows when they are hidden.</summary>
        public void ButtonActive(bool active)
        {
            foreach (var obj in buttonUI)
            {
                if (obj)
                {
                    obj.SetActive(active);
                }
            }
            if (closeButton)
            {
                closeButton.SetActive(!active);
            }
        }

        /// <summary>参加ボタン(the scene wires its click here): joins the room shown.</summary>
        public void Join()
        {
            if (roomInfo_ != null)
            {
                RoomManager.Join(roomInfo_, roomInfo_.eventId.ToString());
            }
        }

        /// <summary>
        /// The current room's live join count against this room's maximum, for the room the user
        /// is in.
        /// </summary>
        public void RealTimeRoomJoinNum()
        {
            if (roomInfo_ != null && roomJoinMember)
            {
                roomJoinMember.text = SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.JoinRoomInfo.roomJoinNum + "/" + roomInfo_.roomJoinMaxNum;
            }
        }
    }
}
