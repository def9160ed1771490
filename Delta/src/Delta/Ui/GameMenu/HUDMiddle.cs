/*
 * Drives the middle HUD strip. On first initialization it wires the share and grab-release
 * collider buttons and sets the share button's background sprite. In the ticket flow it also
 * re-initializes the room exit countdown on every Initialize call. The share button posts a fixed
 * message through ShareHandler, and the grab-release button makes the left hand controller release
 * its grip. Other code toggles the grab-release button's visibility through GrabObj.
 */
using Delta.Ui.Common;
using UnityEngine;
using UnityEngine.UI;

namespace Delta.Ui.GameMenu
{
    public class HUDMiddle : MenuBase
    {
        public enum UIButtonType
        {
            ViewPoint = 0,
        }

        /// <summary>
        /// Exposes the grab-release button's GameObject; ShowGrabReleaseButton,
        /// HideGrabReleaseButton and SetGrabIcon all toggle this same object.
        /// </summary>
        public GameObject GrabObj => grabRelease.gameObject;
        // シェアボタン
        [SerializeField]
        private UiColliderCallbacker share = null;
        /// <summary> シェアボタン：背景 </summary>
        [SerializeField]
        private Image shareButtonImage = null;
        [SerializeField]
        private Sprite androidShareSprite = null;
        [SerializeField]
        private Sprite otherShareSprite = null;

        // グリップユーザーボタン
        [SerializeField]
        private UiColliderCallbacker grabRelease = null;
        [SerializeField]
        private RoomExitCountDown roomCountDown;

        private bool isInitialize = false;//初期化完了済みフラグ

        /// <summary>
        /// 初期化
        /// </summary>
        public override void Initialize(string option = null)
        {
            if (!isInitialize)
            {
                Once();
            }
            // Unlike the one-time wiring above, this check runs on every Initialize call, so the
            // countdown is reset each time the HUD is initialized in the ticket flow.
            if(Core.Utility.AppConfig.flowType == Core.Utility.AppConfig.FlowType.Ticket)
            {
                //ルーム退室タイマー初期化
                roomCountDown.Initialize();
            }
        }
        /// <summary>
        /// 1回だけ実行
        /// </summary>
        protected override void Once()
        {
            // シェアボタン
            share.Callback = OnSelectShare;
            shareButtonImage.sprite = otherShareSprite;//アイコン/背景の設定

            grabRelease.Callback = OnSelectGrabRelease;

            isInitialize = true;
        }

        // シェアボタンが押されたとき
        private void OnSelectShare()
        {
            Core.Utility.ShareHandler.Share($"シェアテスト #testFro", "https://web.dev.share.example/");
        }

        // グリップユーザーボタンを押したとき
        private void OnSelectGrabRelease()
        {
            // The release is always sent to the left hand controller (HandType.L).
            Device.DeviceTypeManager.Instance.GetHand(Device.HandControllerBase.HandType.L).GrabRelease();
        }
        // グリップボタンを表示する
        public void ShowGrabReleaseButton()
        {
            GrabObj?.SetActive(true);
        }
        // グリップボタンを非表示する
        public void HideGrabReleaseButton()
        {
            GrabObj?.SetActive(false);
        }
        /// <summary>
        /// Same effect as ShowGrabReleaseButton or HideGrabReleaseButton, chosen by the flag: true
        /// shows the grab-release button and false hides it.
        /// </summary>
        public void SetGrabIcon(bool flag)
        {
            if (GrabObj != null)
            {
                GrabObj.SetActive(flag);
            }
        }
    }
}
