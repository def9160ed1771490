using System.Collections.Generic;
using IwSdk.Common.Constant;
using IwSdk.Component.Gimmick.Gadget;
using UnityEngine;

namespace IwSdk.Component.Gimmick.Action
{
    /// <summary>
    /// Turns the cameras that draw into textures on or off (one flag a camera).
    /// </summary>
    public class IW_GimmickAction_TargetTextureCameraActive : IW_GimmickActionCluster
    {
        //--------------------------------------------------------------
        public List<Camera> cameras = new List<Camera>();
        public bool[] active = new bool[0];
        public IW_StreamingOBS TargetStreamingOBS = null;   //カメラの映像を表示するモニター

        //--------------------------------------------------------------
        public override IW_GimmickActionType GetActionType()
        {
            return IW_GimmickActionType.TARGET_TEXTURE_CAMERA_ACTIVE;
        }
    }
}
