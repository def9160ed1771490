/*
 * Carries only data for a directional light change: useLight_, true by default, and a colour and
 * an intensity, each paired with a use flag that is false by default.
 */
using IwSdk.Common.Constant;
using UnityEngine;

namespace IwSdk.Component.Gimmick.Action
{
    /// <summary>
    /// Changes the scene's directional light.
    /// </summary>
    public class IW_GimmickAction_DirectionalLight : IW_GimmickActionCluster
    {
        //--------------------------------------------------------------
        public bool useLight_ = true;
        public bool useColor_ = false;
        public Color color_ = Color.white;
        public bool useIntensity_ = false;
        public float intensity_ = 1f;

        //--------------------------------------------------------------
        public override IW_GimmickActionType GetActionType()
        {
            return IW_GimmickActionType.SET_DIRECTIONAL_LIGHT;
        }
    }
}
