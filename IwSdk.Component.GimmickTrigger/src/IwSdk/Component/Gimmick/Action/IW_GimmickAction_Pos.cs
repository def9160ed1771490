using IwSdk.Common.Constant;
using UnityEngine;

namespace IwSdk.Component.Gimmick.Action
{
    /// <summary>
    /// Moves the receivers to a position (world or local), or to a target object's position.
    /// </summary>
    public class IW_GimmickAction_Pos : IW_GimmickActionCluster
    {
        //--------------------------------------------------------------
        public GameObject targetObject_ = null;     //指定があればこの位置へ
        public bool isWorldPos_ = true;
        public Vector3 setPos_ = Vector3.zero;

        //--------------------------------------------------------------
        public override IW_GimmickActionType GetActionType()
        {
            return IW_GimmickActionType.SET_POS;
        }
    }
}
