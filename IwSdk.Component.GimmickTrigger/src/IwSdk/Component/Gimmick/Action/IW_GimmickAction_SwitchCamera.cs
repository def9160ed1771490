/*
 * Holds a camera list, empty by default, and an int index into it, and reports SWITCH_CAMERA. The
 * class keeps data only.
 */
using System.Collections.Generic;
using IwSdk.Common.Constant;
using UnityEngine;

namespace IwSdk.Component.Gimmick.Action
{
    /// <summary>
    /// Switches which of the cameras is on (current).
    /// </summary>
    public class IW_GimmickAction_SwitchCamera : IW_GimmickActionCluster
    {
        //--------------------------------------------------------------
        public List<Camera> cameras = new List<Camera>();
        /// <summary>
        /// With an empty list, this default of 0 points at no camera.
        /// </summary>
        public int current = 0;

        //--------------------------------------------------------------
        public override IW_GimmickActionType GetActionType()
        {
            return IW_GimmickActionType.SWITCH_CAMERA;
        }
    }
}
