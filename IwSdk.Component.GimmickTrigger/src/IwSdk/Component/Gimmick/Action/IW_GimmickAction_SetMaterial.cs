/*
 * Stores a material bank index, 0 by default, and reports SET_MATERIAL. Nothing in the class
 * checks the index against any bank's size.
 */
using IwSdk.Common.Constant;
using UnityEngine;

namespace IwSdk.Component.Gimmick.Action
{
    /// <summary>
    /// Sets the receivers' material from the material bank.
    /// </summary>
    public class IW_GimmickAction_SetMaterial : IW_GimmickActionCluster
    {
        //--------------------------------------------------------------
        public int bankIndex_ = 0;

        //--------------------------------------------------------------
        public override IW_GimmickActionType GetActionType()
        {
            return IW_GimmickActionType.SET_MATERIAL;
        }
    }
}
