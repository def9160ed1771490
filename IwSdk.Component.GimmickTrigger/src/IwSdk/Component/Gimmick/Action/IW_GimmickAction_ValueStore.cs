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
        // 受信した値を保持する
        public void StoreValue(byte[] data)
        {
            TemporaryArray = (byte[])data.Clone();
        }

        //--------------------------------------------------------------
        public override IW_GimmickActionType GetActionType()
        {
            return IW_GimmickActionType.SET_VALUE_STORET;
        }
    }
}
