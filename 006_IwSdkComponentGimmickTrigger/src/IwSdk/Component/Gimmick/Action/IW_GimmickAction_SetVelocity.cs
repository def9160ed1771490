using IwSdk.Common.Constant;
using UnityEngine;

namespace IwSdk.Component.Gimmick.Action
{
    /// <summary>
    /// Sets or adds the velocity of the receivers' rigidbodies (and of avatars through their collision children): along a fixed direction, a direction of a transform, or towards a target.
    /// </summary>
    public class IW_GimmickAction_SetVelocity : IW_GimmickActionCluster
    {
        //--------------------------------------------------------------
        public const string AVATAR_VELOCITY_COLLISION_EXIT = "AvatarVelocityCollisionExit";     //退出者用
        public const string AVATAR_VELOCITY_COLLISION_ENTER = "AvatarVelocityCollisionEnter";   //進入者用

        public enum eTransFormDir
        {
            Forward,
            Back,
            Right,
            Left,
            Up,
            Down,
        }

        public enum eSetType
        {
            eAdd,
            eReplace,
        }

        public bool isAnyTargetDir_ = false;        //setDirTargetObjectの向きを使う
        public GameObject setDirTargetObject = null;
        public bool isTransformDir_ = false;        //velocityDirType_の軸を使う
        public eTransFormDir velocityDirType_ = eTransFormDir.Forward;
        public Vector3 setVelocityDir_ = Vector3.forward;
        public float setVelocityForce_ = 1f;
        public eSetType setVelocityType_ = eSetType.eReplace;

        //--------------------------------------------------------------
        public override IW_GimmickActionType GetActionType()
        {
            return IW_GimmickActionType.SET_VELOCITY;
        }
    }
}
