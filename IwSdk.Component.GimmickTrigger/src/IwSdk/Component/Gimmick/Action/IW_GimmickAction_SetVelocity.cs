/*
 * Holds velocity settings and reports SET_VELOCITY. CreateVelocityData builds the velocity for
 * avatars. It picks a direction, either the stored vector or one of this object's axes when
 * isTransformDir_ is set. It then normalizes that direction and scales it by setVelocityForce_,
 * carrying over the add-or-replace type. The two string constants hold names for avatar collision
 * exit and enter.
 */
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
        // アバターに与える速度
        public class VelocityData
        {
            public Vector3 velocity;
            public eSetType setType;
        }

        //--------------------------------------------------------------
        // アバター用の速度（向きは固定方向か、このオブジェクトの軸）
        public VelocityData CreateVelocityData()
        {
            // With isTransformDir_ off, the stored vector is used as the direction, and only its
            // direction matters after normalizing.
            var dir = setVelocityDir_;
            if (isTransformDir_)
            {
                // Axes are read from this object's transform at call time, so the result follows
                // its current rotation. Back, Left and Down are the negated forward, right and up.
                switch (velocityDirType_)
                {
                    case eTransFormDir.Forward: dir = transform.forward; break;
                    case eTransFormDir.Back: dir = -transform.forward; break;
                    case eTransFormDir.Right: dir = transform.right; break;
                    case eTransFormDir.Left: dir = -transform.right; break;
                    case eTransFormDir.Up: dir = transform.up; break;
                    case eTransFormDir.Down: dir = -transform.up; break;
                }
            }
            // The magnitude always equals setVelocityForce_, whatever the stored length: (0, 0, 5)
            // with force 2 gives (0, 0, 2). A zero vector stays zero, because Unity's normalized
            // returns zero for very small vectors. Each call makes a new VelocityData, so editing
            // one afterwards changes neither the fields nor other results.
            return new VelocityData { velocity = dir.normalized * setVelocityForce_, setType = setVelocityType_ };
        }

        //--------------------------------------------------------------
        public override IW_GimmickActionType GetActionType()
        {
            return IW_GimmickActionType.SET_VELOCITY;
        }
    }
}
