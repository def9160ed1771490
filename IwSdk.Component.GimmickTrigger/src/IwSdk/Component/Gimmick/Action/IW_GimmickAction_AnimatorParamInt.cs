/*
 * Carries only data: the name of the Animator int parameter, empty by default, and the value to
 * set, 0 by default, with GetActionType giving the fixed kind SET_ANIMATOR_PARAM_INT.
 */
using IwSdk.Common.Constant;
using UnityEngine;

namespace IwSdk.Component.Gimmick.Action
{
    /// <summary>
    /// Sets an int parameter of the receivers' Animators.
    /// </summary>
    public class IW_GimmickAction_AnimatorParamInt : IW_GimmickActionCluster
    {
        //--------------------------------------------------------------
        public string setParamName_ = "";
        public int setParam_ = 0;

        //--------------------------------------------------------------
        public override IW_GimmickActionType GetActionType()
        {
            return IW_GimmickActionType.SET_ANIMATOR_PARAM_INT;
        }
    }
}
