using IwSdk.Common.Constant;
using IwSdk.Component.SaveData;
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
        public IW_SaveData SaveData = null;     //更新するセーブデータ
        public string SubKey = "";              //更新するサブキー

        //--------------------------------------------------------------
        public override IW_GimmickActionType GetActionType()
        {
            return IW_GimmickActionType.SAVE_DATA_UPDATE;
        }
    }
}
