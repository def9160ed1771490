using IwSdk.Common.Constant;
using UnityEngine;

namespace IwSdk.Component.Gimmick.Action
{
    /// <summary>
    /// Stores values in the receivers' value store; TemporaryArray holds the bytes to send.
    /// </summary>
    public class IW_GimmickAction_ValueStore : IW_GimmickActionCluster
    {
        //--------------------------------------------------------------
        public byte[] TemporaryArray = new byte[0];

        //--------------------------------------------------------------
        public override IW_GimmickActionType GetActionType()
        {
            return IW_GimmickActionType.SET_VALUE_STORET;
        }
    }
}
