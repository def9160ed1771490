/*
 * Confirm handler for a popup that plays the OK sound, queues the main scene's default
 * initialization to run after closing, and then closes.
 */
using UnityEngine;
using Delta.Core.Utility;
using Delta.Ui.Common;
using Delta.Sound;

namespace Delta.Ui.GameMenu
{
    public class CheckLobby : PopupBase
    {
        public void Check()
        {
            IWAudioManager.Instance.PlaySound("se_common_ok");
            afterCloseAnimationCallback = SingletonMonoBehaviour<MainScene>.Instance.DefaultInitialize;
            Close();
        }
    }
}
