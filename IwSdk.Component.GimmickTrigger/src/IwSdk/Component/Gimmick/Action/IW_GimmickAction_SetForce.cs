using IwSdk.Common.Constant;
using UnityEngine;

namespace IwSdk.Component.Gimmick.Action
{
    /// <summary>
    /// Adds a force to the receivers' rigidbodies: along a fixed direction, a direction of a transform, or towards a target.
    /// </summary>
    public class IW_GimmickAction_SetForce : IW_GimmickActionCluster
    {
        //--------------------------------------------------------------
        public enum eTransFormDir
        {
            Foward,
            Back,
            Right,
            Left,
            Up,
            Down,
        }

        public bool isAnyTargetDir_ = false;
        public GameObject setDirTargetObject = null;
        public bool isTransformDir_ = false;
        public eTransFormDir forceDirType_ = eTransFormDir.Foward;
        public Vector3 setForceDir_ = Vector3.forward;
        public float setForce_ = 1f;

        //--------------------------------------------------------------
        public override IW_GimmickActionType GetActionType()
        {
            return IW_GimmickActionType.SET_FORCE;
        }
    }
}
