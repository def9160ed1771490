using IwSdk.Common.Constant;
using UnityEngine;

namespace IwSdk.Component.Gimmick.Action
{
    /// <summary>
    /// Sits the player on the chair it belongs to.
    /// </summary>
    public class IW_GimmickAction_ChairStation : IW_GimmickActionCluster
    {
        //--------------------------------------------------------------
        public override IW_GimmickActionType GetActionType()
        {
            return IW_GimmickActionType.SET_SIT;
        }
    }
}
