/*
 * Fills the side tab's grid with the logged-in character's friends, favorites or blocked
 * characters. UpdateList maps the tab to a SocialType and calls SocialManager.RequestList. Its
 * callback, SetList, turns each character into a grid entry, and selecting an entry opens that
 * character's profile popup.
 */
using System.Collections.Generic;
using UnityEngine;

using Delta.Avatar;
using Delta.Core.Utility;
using Delta.Network.Container;
using Delta.Ui.Common;

namespace Delta.Ui.GameMenu
{
    /// <summary>
    /// サイドタブの自分のフレンド・お気に入り・ブロックの一覧
    /// </summary>
    public class SocialUserList : MenuBase
    {
        [SerializeField] private ProfileSmallGridScrollView gridScroll = null;

        /// <summary>
        /// タブの種類の一覧を取り直して表示する
        /// </summary>
        public void UpdateList(UiColliderSideTabButton.Type type)
        {
            SocialType socialType;
            switch (type)
            {
                case UiColliderSideTabButton.Type.Friend:
                    socialType = SocialType.Friend;
                    break;
                case UiColliderSideTabButton.Type.Favorite:
                    socialType = SocialType.Favorite;
                    break;
                case UiColliderSideTabButton.Type.Block:
                    socialType = SocialType.Blocked;
                    break;
                // The User and Guild tabs have no list, so they map to Unkown. RequestList answers
                // Unkown at once with null, and SetList then shows no entries.
                default:
                    socialType = SocialType.Unkown;
                    break;
            }
            // The list requested here is always the logged-in character's own, not another user's.
            string myUuid = SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.LoginInfo.characterUuid;
            SocialManager.RequestList(socialType, myUuid, SetList);
        }

        private void SetList(CharacterData[] characters)
        {
            if (gridScroll == null)
            {
                return;
            }
            var list = new List<ProfileSmallGridScrollData>();
            // A null array still reaches Initialize, just with no entries.
            if (characters != null)
            {
                foreach (var character in characters)
                {
                    list.Add(new ProfileSmallGridScrollData
                    {
                        uiInfo = new NodeProfileSmall.ProfileInfo { name = character.name, uuId = character.characterUuid },
                        selectFunc = OnSelect,
                    });
                }
            }
            gridScroll.Initialize(list);
        }

        private void OnSelect(ProfileSmallGridScrollData data)
        {
            var popup = PopupManager.Instance.OpenPopup<ProfilePopup>("Prefab/Menu/PopUp/Profile_user", false, false);
            if (popup != null)
            {
                // The popup is opened for the uuid stored in the entry when SetList built it.
                popup.Initialize(data.uiInfo.uuId);
            }
        }
    }
}
