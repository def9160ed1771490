using IwSdk.Common.Constant;
using UnityEngine;

namespace IwSdk.Component.Gimmick.Action
{
    /// <summary>
    /// Sets a bool parameter of the receivers' Animators, or flips it (switching_).
    /// </summary>
    public class IW_GimmickAction_AnimatorParamBool : IW_GimmickActionCluster
    {
        //--------------------------------------------------------------
        public string setParamName_ = "";
        public bool setParam_ = false;
        public bool switching_ = false;

        //--------------------------------------------------------------
        public override IW_GimmickActionType GetActionType()
        {
            return IW_GimmickActionType.SET_ANIMATOR_PARAM_BOOL;
        }
    }
}
