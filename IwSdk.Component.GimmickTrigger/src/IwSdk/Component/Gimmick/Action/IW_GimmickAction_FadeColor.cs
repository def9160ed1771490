/*
 * Carries only data for a colour fade: its direction, its two colours and its length in seconds.
 */
using IwSdk.Common.Constant;
using UnityEngine;

namespace IwSdk.Component.Gimmick.Action
{
    /// <summary>
    /// Fades the receivers from one colour to another over Time seconds.
    /// </summary>
    public class IW_GimmickAction_FadeColor : IW_GimmickActionCluster
    {
        //--------------------------------------------------------------
        public enum FadeType
        {
            FORWARD,
            BACKWARD,
        }

        /// <summary>
        /// The defaults fade forward from opaque black (0,0,0,1) to clear (0,0,0,0) over 1 second.
        /// </summary>
        public FadeType Type = FadeType.FORWARD;
        public Color FromColor = Color.black;
        public Color ToColor = Color.clear;
        public float Time = 1f;

        //--------------------------------------------------------------
        public override IW_GimmickActionType GetActionType()
        {
            return IW_GimmickActionType.FADE_COLOR;
        }
    }
}
