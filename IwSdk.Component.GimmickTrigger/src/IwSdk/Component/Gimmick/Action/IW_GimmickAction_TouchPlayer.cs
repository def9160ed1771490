using IwSdk.Common.Constant;
using UnityEngine;

namespace IwSdk.Component.Gimmick.Action
{
    /// <summary>
    /// Carries the players touching the receiver along with it.
    /// </summary>
    public class IW_GimmickAction_TouchPlayer : IW_GimmickActionCluster
    {
        //--------------------------------------------------------------
        public override IW_GimmickActionType GetActionType()
        {
            return IW_GimmickActionType.SET_TOUCH_PLAYER;
        }
    }
}
