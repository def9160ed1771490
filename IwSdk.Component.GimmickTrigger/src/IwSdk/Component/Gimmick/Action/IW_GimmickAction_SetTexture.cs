/*
 * Stores a texture bank index, 0 by default, and reports SET_TEXTURE. The class does not check the
 * index against any bank.
 */
using IwSdk.Common.Constant;
using UnityEngine;

namespace IwSdk.Component.Gimmick.Action
{
    /// <summary>
    /// Sets the receivers' texture from the texture bank.
    /// </summary>
    public class IW_GimmickAction_SetTexture : IW_GimmickActionCluster
    {
        //--------------------------------------------------------------
        public int BankIndex = 0;

        //--------------------------------------------------------------
        public override IW_GimmickActionType GetActionType()
        {
            return IW_GimmickActionType.SET_TEXTURE;
        }
    }
}
