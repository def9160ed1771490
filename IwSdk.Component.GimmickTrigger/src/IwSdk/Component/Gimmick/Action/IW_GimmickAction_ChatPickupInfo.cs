using IwSdk.Common.Constant;
using UnityEngine;

namespace IwSdk.Component.Gimmick.Action
{
    /// <summary>
    /// Opens the chat held in a present (chatAssign_) at a scale.
    /// </summary>
    public class IW_GimmickAction_ChatPickupInfo : IW_GimmickActionCluster
    {
        //--------------------------------------------------------------
        public int chatAssign_ = 0;
        public float scaleRate_ = 1f;

        //--------------------------------------------------------------
        public override IW_GimmickActionType GetActionType()
        {
            return IW_GimmickActionType.SET_CHATPICKUP;
        }
    }
}
