/*
 * Profile-edit popup: Initialize moves the avatar loading icon to the render texture's position,
 * and the decision and cancel buttons both just close the popup without saving anything here.
 */
using UnityEngine;
using UnityEngine.UI;

using Delta.Core.Utility;
using Delta.Core.Language;

using Delta.Avatar;

using Ui = Delta.Ui;
using Menu = Delta.Ui.GameMenu;

using Network = Delta.Network;
using Delta.Network.WebRequest;
using Delta.Network.Container;

namespace Delta.Ui.GameMenu
{
    public class PopupEditProfile : Common.PopupBase
    {
        [SerializeField]
        RawImage avatarRenderTexture;
        public async void Initialize()
        {


            AvatarInfo avatar = UserInfoManager.Instance.UserInfo.DefaultInfo.OriginalAvatarInfo;

            // Skipped when no raw image is assigned, so the loading icon keeps whatever position
            // it had before.
            if (avatarRenderTexture != null)
            {
                Ui.Common.Loading.LoadManager.SetAvatarLoadIconPos(avatarRenderTexture.transform.position);
            }
        }


        



        /// <summary>
        /// アバター変更ボタンのコールバック.
        /// </summary>
        public void ChangeAvatar()
        {

        }


        /// <summary>
        /// 決定ボタンのコールバック.
        /// </summary>
        public void Decision()
        {
            // Behaves the same as Cancel.
            this.Close();
        }

        /// <summary>
        /// キャンセルボタンのコールバック.
        /// </summary>
        public void Cancel()
        {
            this.Close();
        }

        private void OnDisable()
        {
        }
    }
}
