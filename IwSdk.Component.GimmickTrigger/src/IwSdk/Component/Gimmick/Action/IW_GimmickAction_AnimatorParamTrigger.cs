/*
 * Carries only the name of the Animator trigger parameter; a trigger has no value to store, unlike
 * the bool, int and float actions.
 */
using IwSdk.Common.Constant;
using UnityEngine;

namespace IwSdk.Component.Gimmick.Action
{
    /// <summary>
    /// Sets a trigger parameter of the receivers' Animators.
    /// </summary>
    public class IW_GimmickAction_AnimatorParamTrigger : IW_GimmickActionCluster
    {
        //--------------------------------------------------------------
        public string setParamName_ = "";

        //--------------------------------------------------------------
        public override IW_GimmickActionType GetActionType()
        {
            return IW_GimmickActionType.SET_ANIMATOR_PARAM_TRIGGER;
        }
    }
}
