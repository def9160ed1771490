/*
 * Serializable helper that shows a user's name and UUID in optional Text fields and greys the name
 * when the user is offline. It also toggles an official, host or cast badge from the current
 * room's staff data. Setup stores the name and UUID, then calls Update, which compares the stored
 * UUID with the room info. The class is not a MonoBehaviour, so Update runs only when it is
 * called, never each frame.
 */
using UnityEngine;
using Delta.Core.Utility;
using Delta.Network.Container;
using UnityEngine.UI;

// ユーザ基本情報UIをコントロール
namespace Delta.Ui.GameMenu
{
    [System.Serializable]
    public class UserBaseInfoDisplayController
    {
        [SerializeField]
        Text nameText;
        [SerializeField]
        Text uuidText;
        [SerializeField]
        GameObject officialIcon;
        [SerializeField]
        GameObject staffHostIcon;
        [SerializeField]
        GameObject staffCastIcon;

        public GameObject StaffHostIcon
        {
            get
            {
                return staffHostIcon;
            }
        }
        public GameObject StaffCastIcon
        {
            get
            {
                return staffCastIcon;
            }
        }

        /// <summary>
        /// Backing values are kept even when the matching Text field is unassigned, so the getters
        /// still work without UI.
        /// </summary>
        string name_ = "";
        string uuid_ = "";

        public string name
        {
            get
            {
                return name_;
            }
            set
            {
                if (nameText != null) { nameText.text = value; }
                name_ = value;
            }
        }


        public string uuid
        {
            get
            {
                return uuid_;
            }
            set {
                if (uuidText != null) { uuidText.text = value; }
                uuid_ = value;
            }
        }

        bool isOnline_ = false;
        /// <summary>
        /// Online users get a white name and offline users a grey one; without a name Text only the
        /// flag is stored.
        /// </summary>
        public bool isOnline
        {
            get { return isOnline_; }
            set {
                isOnline_ = value;
                if (nameText != null)
                {
                    if (isOnline_)
                    {
                        nameText.color = Color.white;
                    } else
                    {
                        nameText.color = Color.gray;
                    }
                }
            }
        }

        /// <summary>
        /// None is -1 so that it matches no badge, and SetIcon then hides all three.
        /// </summary>
        public enum IconId
        {
            None = -1,
            Official = 0,
            Host,
            Cast
        };

        // 名前とUUIDをセットして表示
        public void Setup(string name, string uuid)
        {
            // The UUID must be stored before Update runs, because the badge is chosen by comparing
            // it with room data.
            this.name = name;
            this.uuid = uuid;
            this.Update();
        }

        // アイコン更新
        public void Update()
        {
            // アイコンを表示中なら再計算
            if (IsIconEnabled())
            {
                //モンビット
                if (SingletonMonoBehaviour<RoomInfoManager>.Instance.roomInfo != null)
                {
                    // Basic flow: the room character's UUID means host, any staff entry means
                    // cast. Ticket flow: the staff entry's role decides. For any other flow type,
                    // the badges are left as they are.
                    if (AppConfig.flowType == AppConfig.FlowType.Basic)
                    {
                        if (SingletonMonoBehaviour<RoomInfoManager>.Instance.roomInfo.character.characterUuid ==
                            this.uuid_)
                        {
                            SetIcon(IconId.Host);
                        }
                        else if (SingletonMonoBehaviour<RoomInfoManager>.Instance.IsExistStaffInfos(this.uuid_))
                        {
                            // キャスト
                            SetIcon(IconId.Cast);
                        }
                        else
                        {
                            // A user who matches neither the room character nor any staff entry
                            // gets no badge.
                            SetIcon(IconId.None);
                        }
                    }
                    else if (AppConfig.flowType == AppConfig.FlowType.Ticket)
                    {
                        StaffInfo staffInfo = SingletonMonoBehaviour<RoomInfoManager>.Instance.GetStaffInfo(this.uuid_);

                        if (staffInfo != null && staffInfo.roleId == StaffInfo.RoleId.Host)
                        {
                            // ホスト
                            SetIcon(IconId.Host);
                        }
                        else if (staffInfo != null && staffInfo.roleId == StaffInfo.RoleId.Cast)
                        {
                            // キャスト
                            SetIcon(IconId.Cast);
                        }
                        else
                        {
                            SetIcon(IconId.None);
                        }
                    }
                }
                else
                {
                    // With no room info, any badge that was showing is cleared.
                    SetIcon(IconId.None);
                }
            }
        }

        // Idに対応したアイコン表示
        public void SetIcon(IconId iconId)
        {
            // Each assigned badge is set active only when it matches the id, so at most one shows;
            // Update never chooses Official.
            if (officialIcon != null)
            {
                officialIcon.SetActive(iconId == IconId.Official);
            }
            if (staffHostIcon != null)
            {
                staffHostIcon.SetActive(iconId == IconId.Host);
            }
            if (staffCastIcon != null)
            {
                staffCastIcon.SetActive(iconId == IconId.Cast);
            }

        }

        // アイコンが１つでも設定されているか
        public bool IsIconEnabled()
        {
            // True when any badge object is assigned; without badges, Update skips the
            // RoomInfoManager lookup entirely.
            if (officialIcon != null || staffHostIcon != null || staffCastIcon != null)
            {
                return true;
            }
            return false;
        }
    }
}
