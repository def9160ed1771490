/*
 * Holds one flag, IsOn, which is true by default, and identifies itself as SET_RENDERER_VISIBILITY
 * through GetActionType. The class has no behaviour of its own.
 */
using IwSdk.Common.Constant;
using UnityEngine;

namespace IwSdk.Component.Gimmick.Action
{
    /// <summary>
    /// Shows or hides the receivers' renderers.
    /// </summary>
    public class IW_GimmickAction_RendererVisibility : IW_GimmickActionCluster
    {
        //--------------------------------------------------------------
        public bool IsOn = true;

        //--------------------------------------------------------------
        public override IW_GimmickActionType GetActionType()
        {
            return IW_GimmickActionType.SET_RENDERER_VISIBILITY;
        }
    }
}
