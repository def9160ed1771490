/*
 * Holds angular-velocity settings: a direction vector, a power multiplier of 1, a cap of 7 and a
 * flag choosing add over set. GetActionType reports them as SET_ANGULAR_VELOCITY.
 */
using IwSdk.Common.Constant;
using UnityEngine;

namespace IwSdk.Component.Gimmick.Action
{
    /// <summary>
    /// Spins the receivers' rigidbodies (added, or set), up to a maximum.
    /// </summary>
    public class IW_GimmickAction_SetAngularVelocity : IW_GimmickActionCluster
    {
        //--------------------------------------------------------------
        public Vector3 setAnglerData = Vector3.zero;
        public float setPower = 1f;
        public float setAngularMax = 7f;
        public bool isAngularAdd = false;

        //--------------------------------------------------------------
        public override IW_GimmickActionType GetActionType()
        {
            return IW_GimmickActionType.SET_ANGULAR_VELOCITY;
        }
    }
}
