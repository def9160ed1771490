/*
 * Shows one of a user's social lists as a grid of small profiles. Initialize sets the title and
 * asks SocialManager for the list, and SetList, called back with the result, fills the grid.
 * Picking a row opens that user's profile, closes this list and then runs the caller's callback.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

using Delta.Network.Container;
using Delta.Ui.Common;

namespace Delta.Ui.GameMenu
{
    /// <summary>
    /// プロフィールから開くフレンド・お気に入り・申請・ブロックの一覧
    /// </summary>
    public class PopupProfileSocialList : PopupBase
    {
        [SerializeField] private Text titleText = null;
        [SerializeField] private ProfileSmallGridScrollView gridScroll = null;

        /// <summary>
        /// Runs after a pick has opened a profile and closed this list; it may be null.
        /// </summary>
        private Action onSelectNode_;

        /// <summary>
        /// 一覧を開く
        /// </summary>
        /// <param name="title">見出し</param>
        /// <param name="characterUuid">誰の一覧か</param>
        /// <param name="socialType">一覧の種類</param>
        /// <param name="userType">自分の一覧か他の人の一覧か</param>
        /// <param name="onSelectNode">一覧から人を選んでプロフィールを開いたとき</param>
        public void Initialize(string title, string characterUuid, SocialType socialType, ProfilePopup.UserType userType, Action onSelectNode)
        {
            onSelectNode_ = onSelectNode;
            if (titleText != null)
            {
                titleText.text = title;
            }

            // The grid is filled only when SocialManager calls SetList back.
            SocialManager.RequestList(socialType, characterUuid, SetList);
        }

        private void SetList(CharacterData[] characters)
        {
            if (gridScroll == null)
            {
                return;
            }
            var list = new List<ProfileSmallGridScrollData>();
            // A null result still reaches gridScroll.Initialize, as an empty list.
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
            // The profile opens before this list closes, and the callback runs after Close, so by
            // then the profile is already up.
            var popup = PopupManager.Instance.OpenPopup<ProfilePopup>("Prefab/Menu/PopUp/Profile_user", false, false);
            if (popup != null)
            {
                popup.Initialize(data.uiInfo.uuId);
            }
            Close();
            onSelectNode_?.Invoke();
        }
    }
}
