/*
 * Fills one scrollable Text with a user section and a joined-room section, then shows the panel.
 * Initialize asks UserInfoManager to load profile data and reads the result back from the
 * manager's myProfileData field; the other values come straight from the manager's UserInfo login,
 * device and room entries. After the text is set, it scrolls to the top, copies the text's size
 * onto the collider UI, initializes that UI and activates the object.
 */
using Delta.Avatar;
using Delta.Core.Utility;
using Delta.Network.Container;
using Delta.Ui.Common;
using UnityEngine;
using UnityEngine.UI;

namespace Delta.Ui.GameMenu
{
    public class MenuMyProfile : MenuBase
    {
        [SerializeField]
        private Text myProfileText;
        [SerializeField]
        private ScrollRect scrollRect;
        [SerializeField]
        private UiColliderBase ui;
        /// <summary>
        /// Holds the manager's profile data as read on the latest Initialize; each call replaces
        /// it.
        /// </summary>
        private MyProfileData myProfileData;

        /// <summary>
        /// Replaces whatever the text already holds, so each call shows one copy of both
        /// sections with the current values.
        /// </summary>
        public override void Initialize(string option = null)
        {
            // Any return value is discarded; the data is read from the manager's field on the next
            // line, so that line sees whatever this call has left there.
            UserInfoManager.Instance.GetMyProfileData();
            this.myProfileData = UserInfoManager.Instance.myProfileData;

            string text = "";
            text += "【ユーザー情報】--------------------------------------------------------------------------------------------------------";
            text += "\nユーザー名 : " + this.myProfileData.accountName;
            text += "\n\nアカウントトークン : " + UserInfoManager.Instance.UserInfo.LoginInfo.accountToken;
            text += "\nデバイスUUID : " + UserInfoManager.Instance.UserInfo.DeviceInfo.uuid;
            text += "\nキャラクタUUID" + UserInfoManager.Instance.UserInfo.LoginInfo.characterUuid;
            text += "\n【プロフィール】\n" + this.myProfileData.accountProfile;
            text += "\n【所持ポイント】";
            text += "\nAccount PayPoint : " + this.myProfileData.payPoint;
            text += "\nAccount FreePoint : " + this.myProfileData.freePoint;
            text += "\n----------------------------------------------------------------------------------------------------------------------------------";
            // Assigned rather than appended, so the text starts fresh; the room section then follows
            // the user section in the same Text.
            myProfileText.text = text;

            // The leading newline puts the room header on its own line after the closing dashes of
            // the user section.
            string join_room_text = "\n";
            join_room_text += "【ルーム情報】------------------------------------------------------------------------------------------------------------";
            join_room_text += "\n部屋名 : " + UserInfoManager.Instance.UserInfo.JoinRoomInfo.roomName;
            join_room_text += "\nTradeWorldId : " + UserInfoManager.Instance.UserInfo.JoinRoomInfo.roomId;
            join_room_text += "\nWorld binaryCode : " + UserInfoManager.Instance.UserInfo.JoinRoomInfo.binaryCode;
            join_room_text += "\nWorld characterId" + UserInfoManager.Instance.UserInfo.JoinRoomInfo.character.characterUuid;
            join_room_text += "\n現在の参加人数 : " + UserInfoManager.Instance.UserInfo.JoinRoomInfo.roomJoinNum;
            join_room_text += "\n最大参加人数 : " + UserInfoManager.Instance.UserInfo.JoinRoomInfo.roomJoinMaxNum;
            join_room_text += "\n------------------------------------------------------------------------------------------------------------------------";

            myProfileText.text += join_room_text;

            // A normalized vertical position of 1 is the top, so the panel opens at the start of
            // the text wherever it was last scrolled.
            scrollRect.verticalNormalizedPosition = 1f;

            (ui as UiColliderBase).GetComponent<RectTransform>().sizeDelta = myProfileText.GetComponent<RectTransform>().sizeDelta;
            ui.Initialize();
            this.gameObject.SetActive(true);
        }

        /// <summary>
        /// Set only in the constructor and not read anywhere in this class.
        /// </summary>
        private string subTitle;

        public MenuMyProfile() : base()
        {
            this.subTitle = "マイプロフィール";
        }
    }
}
