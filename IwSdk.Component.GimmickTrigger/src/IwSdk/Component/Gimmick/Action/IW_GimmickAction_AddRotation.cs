/*
 * Carries only data: addRotateValue_ holds the x, y and z Euler angles, zero by default, and
 * GetActionType gives the fixed kind SET_ADD_ROTATION.
 */
using IwSdk.Common.Constant;
using UnityEngine;

namespace IwSdk.Component.Gimmick.Action
{
    /// <summary>
    /// Turns the receivers by Euler angles.
    /// </summary>
    public class IW_GimmickAction_AddRotation : IW_GimmickActionCluster
    {
        //--------------------------------------------------------------
        public Vector3 addRotateValue_ = Vector3.zero;

        //--------------------------------------------------------------
        public override IW_GimmickActionType GetActionType()
        {
            return IW_GimmickActionType.SET_ADD_ROTATION;
        }
    }
}
