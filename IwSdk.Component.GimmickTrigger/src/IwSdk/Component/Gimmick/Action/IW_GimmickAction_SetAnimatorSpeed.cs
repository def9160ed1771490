/*
 * Carries one speed value, reported as SET_ANIMATOR_SPEED. Its default of 1 is an Animator's
 * normal playback rate. The class has no logic of its own.
 */
using IwSdk.Common.Constant;
using UnityEngine;

namespace IwSdk.Component.Gimmick.Action
{
    /// <summary>
    /// Sets the speed of the receivers' Animators.
    /// </summary>
    public class IW_GimmickAction_SetAnimatorSpeed : IW_GimmickActionCluster
    {
        //--------------------------------------------------------------
        public float setSpeed_ = 1f;

        //--------------------------------------------------------------
        public override IW_GimmickActionType GetActionType()
        {
            return IW_GimmickActionType.SET_ANIMATOR_SPEED;
        }
    }
}
