/*
 * Marks an action as the TRYON_AVATAR type and carries BinaryCode, an empty string by default, for
 * whatever runs the action to read.
 */
using IwSdk.Common.Constant;
using UnityEngine;

namespace IwSdk.Component.Gimmick.Action
{
    /// <summary>
    /// Puts on the avatar of a binary code.
    /// </summary>
    public class IW_GimmickAction_TryOnAvatar : IW_GimmickActionCluster
    {
        //--------------------------------------------------------------
        public string BinaryCode = "";

        //--------------------------------------------------------------
        public override IW_GimmickActionType GetActionType()
        {
            return IW_GimmickActionType.TRYON_AVATAR;
        }
    }
}
