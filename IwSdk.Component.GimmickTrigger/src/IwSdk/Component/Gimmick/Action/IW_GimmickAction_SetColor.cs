/*
 * Holds one colour, white by default, and reports SET_COLOR through GetActionType. Nothing else
 * happens in this class.
 */
using IwSdk.Common.Constant;
using UnityEngine;

namespace IwSdk.Component.Gimmick.Action
{
    /// <summary>
    /// Sets the colour of the receivers' renderers.
    /// </summary>
    public class IW_GimmickAction_SetColor : IW_GimmickActionCluster
    {
        //--------------------------------------------------------------
        public Color color = Color.white;

        //--------------------------------------------------------------
        public override IW_GimmickActionType GetActionType()
        {
            return IW_GimmickActionType.SET_COLOR;
        }
    }
}
