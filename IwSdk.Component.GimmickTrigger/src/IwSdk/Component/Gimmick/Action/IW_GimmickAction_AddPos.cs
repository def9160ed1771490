using IwSdk.Common.Constant;
using UnityEngine;

namespace IwSdk.Component.Gimmick.Action
{
    /// <summary>
    /// Moves the receivers by an amount, in world axes or their own.
    /// </summary>
    public class IW_GimmickAction_AddPos : IW_GimmickActionCluster
    {
        //--------------------------------------------------------------
        public Vector3 addPosValue_ = Vector3.zero;
        public bool isWorld_ = true;

        //--------------------------------------------------------------
        public override IW_GimmickActionType GetActionType()
        {
            return IW_GimmickActionType.SET_ADD_POS;
        }
    }
}
