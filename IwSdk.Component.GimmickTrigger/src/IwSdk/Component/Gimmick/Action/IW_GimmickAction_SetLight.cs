/*
 * Holds four light values (range, spot angle, intensity and colour), each paired with a bool that
 * is false by default, and reports SET_LIGHT. Storing a value here has no effect by itself.
 */
using IwSdk.Common.Constant;
using UnityEngine;

namespace IwSdk.Component.Gimmick.Action
{
    /// <summary>
    /// Changes the receivers' lights (each value only when its change flag is set).
    /// </summary>
    public class IW_GimmickAction_SetLight : IW_GimmickActionCluster
    {
        //--------------------------------------------------------------
        public bool changeRange_ = false;
        public float range_ = 10f;
        public bool changeSpotAngle_ = false;
        public float spotAngle_ = 30f;
        public bool changeIntensity_ = false;
        public float intensity_ = 1f;
        public bool changeColor_ = false;
        public Color color_ = Color.white;

        //--------------------------------------------------------------
        public override IW_GimmickActionType GetActionType()
        {
            return IW_GimmickActionType.SET_LIGHT;
        }
    }
}
