using IwSdk.Common.Constant;
using UnityEngine;

namespace IwSdk.Component.Gimmick.Action
{
    /// <summary>
    /// Picks the object up; HandType is the hand that holds it.
    /// </summary>
    public class IW_GimmickAction_Pickup : IW_GimmickActionCluster
    {
        //--------------------------------------------------------------
        public HandType HandType = HandType.None;

        //--------------------------------------------------------------
        public override IW_GimmickActionType GetActionType()
        {
            return IW_GimmickActionType.PICKUP;
        }
    }
}
