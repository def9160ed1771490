/*
 * Holds a destination for the player in one of two forms, chosen by settingType: a Transform
 * reference, or a position and rotation pair. GetActionType reports TELEPORT_PLAYER.
 */
using IwSdk.Common.Constant;
using UnityEngine;

namespace IwSdk.Component.Gimmick.Action
{
    /// <summary>
    /// Moves the player to a transform or to a position and rotation.
    /// </summary>
    public class IW_GimmickAction_TeleportPlayer : IW_GimmickActionCluster
    {
        //--------------------------------------------------------------
        public enum SettingType
        {
            Transform,
            Vector,
        }

        /// <summary>
        /// Transform is the default, so position_ and rotation_ apply only when Vector is chosen.
        /// </summary>
        public SettingType settingType = SettingType.Transform;
        public Transform transform_ = null;
        public Vector3 position_ = Vector3.zero;
        public Vector3 rotation_ = Vector3.zero;

        //--------------------------------------------------------------
        public override IW_GimmickActionType GetActionType()
        {
            return IW_GimmickActionType.TELEPORT_PLAYER;
        }
    }
}
