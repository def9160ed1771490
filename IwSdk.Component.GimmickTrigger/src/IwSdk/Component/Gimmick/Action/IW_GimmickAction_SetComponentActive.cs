using IwSdk.Common.Constant;
using UnityEngine;

namespace IwSdk.Component.Gimmick.Action
{
    /// <summary>
    /// Enables or disables a component (of targetComponent_'s type) on the receivers.
    /// </summary>
    public class IW_GimmickAction_SetComponentActive : IW_GimmickActionCluster
    {
        //--------------------------------------------------------------
        public UnityEngine.Component targetComponent_ = null;
        public bool setActive_ = true;

        //--------------------------------------------------------------
        public override IW_GimmickActionType GetActionType()
        {
            return IW_GimmickActionType.SET_COMPONENT_ACTIVE;
        }
    }
}
