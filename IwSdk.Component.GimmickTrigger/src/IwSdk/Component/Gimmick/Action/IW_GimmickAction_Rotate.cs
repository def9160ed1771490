/*
 * Holds a target rotation, identity by default, and a flag for whether it applies as a local
 * rotation. GetActionType reports SET_ROTATION, and the class does nothing else.
 */
using IwSdk.Common.Constant;
using UnityEngine;

namespace IwSdk.Component.Gimmick.Action
{
    /// <summary>
    /// Sets the rotation of the receivers (local or world).
    /// </summary>
    public class IW_GimmickAction_Rotate : IW_GimmickActionCluster
    {
        //--------------------------------------------------------------
        public Quaternion rotation_ = Quaternion.identity;
        public bool isLocal_ = false;       //ローカル回転で設定する

        //--------------------------------------------------------------
        public override IW_GimmickActionType GetActionType()
        {
            return IW_GimmickActionType.SET_ROTATION;
        }
    }
}
