using IwSdk.Common.Constant;
using UnityEngine;

namespace IwSdk.Component.Gimmick.Action
{
    /// <summary>
    /// Updates a value of the world's save data; IsFail marks the update as a failure.
    /// </summary>
    public class IW_GimmickAction_SaveDataUpdate : IW_GimmickActionCluster
    {
        //--------------------------------------------------------------
        public bool IsFail = false;

        //--------------------------------------------------------------
        public override IW_GimmickActionType GetActionType()
        {
            return IW_GimmickActionType.SAVE_DATA_UPDATE;
        }
    }
}
