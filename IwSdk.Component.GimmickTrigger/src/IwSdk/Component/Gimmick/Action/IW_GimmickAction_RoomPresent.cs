/*
 * Stores the target of a present action: a sync type, a present box ID, a present gimmick ID and a
 * target user ID. It reports itself as SET_ROOM_PRESENT. SetGimmick fills all three IDs in one
 * call and leaves SyncType as it was.
 */
using IwSdk.Common.Constant;
using UnityEngine;

namespace IwSdk.Component.Gimmick.Action
{
    /// <summary>
    /// Opens a present box of the room for a user.
    /// </summary>
    public class IW_GimmickAction_RoomPresent : IW_GimmickActionCluster
    {
        //--------------------------------------------------------------
        public enum eSyncType
        {
            SEND_ACTION_FUNC,
            SEND_UI,
            eHide_Disable,
        }

        public eSyncType SyncType = eSyncType.SEND_UI;
        public long PresentBoxId = 0;
        public long PresentGimmickId = 0;
        /// <summary>
        /// Starts as an empty string, not null. SetGimmick stores whatever it is given, including
        /// null.
        /// </summary>
        public string TargetUserId = "";

        //--------------------------------------------------------------
        public void SetGimmick(long gimmickId, long presentBoxId, string targetUserId)
        {
            PresentGimmickId = gimmickId;
            PresentBoxId = presentBoxId;
            TargetUserId = targetUserId;
        }

        //--------------------------------------------------------------
        public override IW_GimmickActionType GetActionType()
        {
            return IW_GimmickActionType.SET_ROOM_PRESENT;
        }
    }
}
