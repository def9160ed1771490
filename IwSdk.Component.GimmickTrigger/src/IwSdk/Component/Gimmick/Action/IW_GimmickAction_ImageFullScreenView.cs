/*
 * Carries only the texture to show, null by default, with GetActionType giving the fixed kind
 * IMAGE_FULL_SCREEN.
 */
using IwSdk.Common.Constant;
using UnityEngine;

namespace IwSdk.Component.Gimmick.Action
{
    /// <summary>
    /// Shows a texture full screen.
    /// </summary>
    public class IW_GimmickAction_ImageFullScreenView : IW_GimmickActionCluster
    {
        //--------------------------------------------------------------
        public Texture2D DisplayTexture = null;

        //--------------------------------------------------------------
        public override IW_GimmickActionType GetActionType()
        {
            return IW_GimmickActionType.IMAGE_FULL_SCREEN;
        }
    }
}
