/*
 * Carries one string, Log, which is empty by default, and reports SEND_LOG_KEY through
 * GetActionType. The class holds data only.
 */
using IwSdk.Common.Constant;
using UnityEngine;

namespace IwSdk.Component.Gimmick.Action
{
    /// <summary>
    /// Sends a user log key.
    /// </summary>
    public class IW_GimmickAction_SendLogKey : IW_GimmickActionCluster
    {
        //--------------------------------------------------------------
        public string Log = "";

        //--------------------------------------------------------------
        public override IW_GimmickActionType GetActionType()
        {
            return IW_GimmickActionType.SEND_LOG_KEY;
        }
    }
}
