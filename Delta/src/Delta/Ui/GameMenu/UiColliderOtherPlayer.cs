/*
 * Collider on another player's avatar that opens that player's profile by character id when
 * clicked.
 */
using UnityEngine;
using Delta.Avatar;
using Delta.Ui.Common;
using Delta.Ui.World.Profile;

namespace Delta.Ui.GameMenu
{
    /// <summary>
    /// 他のプレイヤーの当たり判定. Clicking it opens that player's simple profile.
    /// </summary>
    public class UiColliderOtherPlayer : UiColliderBase
    {
        public override void ButtonAction_play(Transform t = null)
        {
            var player = GetComponentInParent<OtherPlayer>();
            // If there is no OtherPlayer above this object, or no sync object yet, the click does
            // nothing.
            if (player != null && player.SyncObj != null)
            {
                Core.Utility.SingletonMonoBehaviour<OtherUserProfile>.Instance.OpenProfile(player.SyncObj.CharacterID);
            }
        }
    }
}
