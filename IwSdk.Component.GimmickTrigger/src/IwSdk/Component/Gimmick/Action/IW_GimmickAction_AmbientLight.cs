/*
 * Carries only data for an ambient light change: the flag useColor_, false by default, and the
 * colour color_, white by default, with GetActionType giving the fixed kind SET_AMBIENT_LIGHT.
 */
using IwSdk.Common.Constant;
using UnityEngine;

namespace IwSdk.Component.Gimmick.Action
{
    /// <summary>
    /// Changes the scene's ambient light colour.
    /// </summary>
    public class IW_GimmickAction_AmbientLight : IW_GimmickActionCluster
    {
        //--------------------------------------------------------------
        public bool useColor_ = false;
        public Color color_ = Color.white;

        //--------------------------------------------------------------
        public override IW_GimmickActionType GetActionType()
        {
            return IW_GimmickActionType.SET_AMBIENT_LIGHT;
        }
    }
}
