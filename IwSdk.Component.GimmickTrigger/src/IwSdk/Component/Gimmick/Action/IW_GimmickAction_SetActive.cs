using System.Collections.Generic;
using IwSdk.Common.Constant;
using UnityEngine;

namespace IwSdk.Component.Gimmick.Action
{
    /// <summary>
    /// Turns the receivers on or off: by ActiveList (one entry a receiver: 1 on, -1 off, 0 unchanged), else toggles them (isRepeate_) or sets isEnable_.
    /// </summary>
    public class IW_GimmickAction_SetActive : IW_GimmickActionCluster
    {
        //--------------------------------------------------------------
        public List<int> ActiveList = new List<int>();
        public bool isEnable_ = true;
        public bool isRepeate_ = false;         //切り替え

        //--------------------------------------------------------------
        public override IW_GimmickActionType GetActionType()
        {
            return IW_GimmickActionType.SET_GIMMICK_ACTIVE;
        }
    }
}
