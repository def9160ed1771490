/*
 * Carries only data: the name of the Animator float parameter, empty by default, and the value to
 * set, 0 by default, with GetActionType giving the fixed kind SET_ANIMATOR_PARAM_FLOAT.
 */
using IwSdk.Common.Constant;
using UnityEngine;

namespace IwSdk.Component.Gimmick.Action
{
    /// <summary>
    /// Sets a float parameter of the receivers' Animators.
    /// </summary>
    public class IW_GimmickAction_AnimatorParamFloat : IW_GimmickActionCluster
    {
        //--------------------------------------------------------------
        public string setParamName_ = "";
        public float setParam_ = 0f;

        //--------------------------------------------------------------
        public override IW_GimmickActionType GetActionType()
        {
            return IW_GimmickActionType.SET_ANIMATOR_PARAM_FLOAT;
        }
    }
}
