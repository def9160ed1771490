/*
 * Handles a tab button in the game menu. Only the WorldDetail state does anything: it opens a
 * detail popup filled with the room the user has joined. The other named tabs do nothing here, and
 * None logs a warning.
 */
using UnityEngine;
using UnityEngine.UI;

using Delta.Ui.Common;

namespace Delta.Ui.GameMenu
{
    using Core.Utility;
    using Avatar;
    
    public class UiColliderTab : UiColliderButton
    {
        private enum State
        {
            None = 0,

            SideTabMenu,
            Event,
            News,
            Log,
            Option,
            WorldDetail
        }

        [SerializeField]
        private State buttonState;

        bool delayCheck;

        /// <summary>
        /// Does not call base.Initialize; it only initializes a NodeBase on the same object if
        /// there is one, and always reports success.
        /// </summary>
        public override bool Initialize()
        {
            var node = this.GetComponent<NodeBase>();
            if (node)
                node.Initialize();

            return true;
        }

        protected override void BtAction()
        {
            switch (buttonState)
            {
                case State.WorldDetail:
                    // PopupはResourcesのフォルダ階層も指定しなければならないので以下のように指定しています。必要に応じてPopupManagerの項目を変更してください
                    WorldDetail worldDetail = PopupManager.Instance.OpenPopup("WorldDetail", false) as WorldDetail;
                    worldDetail.InitializeRoom(SingletonMonoBehaviour<UserInfoManager>.Instance.UserInfo.JoinRoomInfo);
                    // Sets up the popup to describe the joined room: it passes false to
                    // ButtonActive, then refreshes the live join count.
                    worldDetail.ButtonActive(false);
                    worldDetail.RealTimeRoomJoinNum();

                    break;

                case State.SideTabMenu:
                case State.Event:
                case State.News:
                case State.Log:
                case State.Option:
                    break;

                default:
                    // Only None (or an unlisted value) gets here; the object's name is logged so
                    // the unset button can be found in the scene.
                    Debug.LogWarning("Not Set Button State : " + name);
                    break;
            }
        }
    }
}
