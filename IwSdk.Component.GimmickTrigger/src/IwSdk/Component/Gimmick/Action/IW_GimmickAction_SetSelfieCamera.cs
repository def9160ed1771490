using IwSdk.Common.Constant;
using IwSdk.Component.Gimmick.Gadget;
using UnityEngine;

namespace IwSdk.Component.Gimmick.Action
{
    /// <summary>
    /// Points a selfie camera at an avatar: attached to one bone, looking at another.
    /// </summary>
    public class IW_GimmickAction_SetSelfieCamera : IW_GimmickActionCluster
    {
        //--------------------------------------------------------------
        public Camera actSelfieCamera_ = null;
        /// <summary>
        /// Both bones default to the head, so the camera is attached to and aims at the same bone
        /// until one is changed.
        /// </summary>
        public HumanBodyBones actAttachAvatarBone_ = HumanBodyBones.Head;
        public HumanBodyBones actLockAtAvatarBone_ = HumanBodyBones.Head;
        public float actCameraOffset_ = 1f;
        public IW_StreamingOBS SelfieStreamingOBS = null;   //カメラを配信に使うモニター

        //--------------------------------------------------------------
        public override IW_GimmickActionType GetActionType()
        {
            return IW_GimmickActionType.SELFIE_CAMERA;
        }
    }
}
