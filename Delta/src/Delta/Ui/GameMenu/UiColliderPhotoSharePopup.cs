/*
 * Handles the buttons of the VRoid share popup: Close closes it, and Share posts its photo with
 * the caption and age-limit setting. Any press made while that popup is on top turns player
 * movement back on. This includes a Share press ignored because an upload is in progress, since
 * movement is enabled before the switch.
 */
using Delta.Ui.Common;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Caldatra.VroidSdk.Api.DataModel;

namespace Delta.Ui.GameMenu
{
    public class UiColliderPhotoSharePopup : UiColliderButton
    {
        public enum State
        {
            None = 0,

            Close,
            Share
        }

        [SerializeField] private State buttonState;
        /// <summary>
        /// Guards against starting a second upload; it is cleared only by the ShareVRoid completion
        /// callback.
        /// </summary>
        private bool isVroidHubPost;

        public override bool Initialize()
        {
            if (!base.Initialize()) return false;

            var bt = GetComponent<Button>();
            if (bt != null)
            {
                bt.onClick.AddListener(BtAction);
            }

            return true;
        }

        public override void ButtonAction_play(Transform t = null)
        {
            base.ButtonAction_play(t);

            BtAction();
        }

        private void BtAction()
        {
            var popup = PopupManager.Instance.GetPopup() as PopupPhotoShareVRoid;
            if (popup == null) return;

            //移動許可
            Core.Utility.SingletonMonoBehaviour<Device.MoveController>.Instance.EnableControl = true;

            switch (buttonState)
            {
                case State.Close:

                    popup.Close();
                    break;

                case State.Share:

                    if (isVroidHubPost) return;

                    isVroidHubPost = true;

                    // The caption always begins with a fixed hashtag line, followed by the text
                    // typed into the popup.
                    string caption = "#ZALVIVEX\n" + popup.caption.text;

                    // The dropdown index is cast directly to EnumAgeLimit, so the dropdown's
                    // option order must match that enum's values.
                    popup.photoShare.ShareVRoid(popup.PhotoImage, caption, (EnumAgeLimit)popup.reading.value, false, () =>
                    {
                        isVroidHubPost = false;
                    });
                    break;
            }
        }
    }
}
