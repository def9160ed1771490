using IwSdk.Common.Constant;
using UnityEngine;

namespace IwSdk.Component.Gimmick.Action
{
    /// <summary>
    /// Turns one target (Assign) of the receivers' bundle list on or off, or toggles it (IsRepeat).
    /// </summary>
    public class IW_GimmickAction_ActivateObjectBundle : IW_GimmickActionCluster
    {
        //--------------------------------------------------------------
        public int Assign = 0;
        public bool IsEnable = true;
        public bool IsRepeat = false;

        //--------------------------------------------------------------
        public override IW_GimmickActionType GetActionType()
        {
            return IW_GimmickActionType.ACTIVATE_OBJECT_BUNDLE;
        }
    }
}
