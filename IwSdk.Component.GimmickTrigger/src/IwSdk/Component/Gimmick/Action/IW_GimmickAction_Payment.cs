/*
 * Keeps the settings of a payment action as plain public fields; the strings start empty rather
 * than null, Price starts at zero, and nothing here checks them.
 */
using IwSdk.Common.Constant;
using UnityEngine;

namespace IwSdk.Component.Gimmick.Action
{
    /// <summary>
    /// Payment of a product.
    /// </summary>
    public class IW_GimmickAction_Payment : IW_GimmickActionCluster
    {
        //--------------------------------------------------------------
        public IW_PaymentType PayType = IW_PaymentType.None;
        public string URL = "";
        public string GimmickName = "";
        public string ProductID = "";
        public string FlavorText = "";
        public int Price = 0;

        //--------------------------------------------------------------
        public override IW_GimmickActionType GetActionType()
        {
            // Returns the constant PAYMENT tag, whatever the fields hold.
            return IW_GimmickActionType.PAYMENT;
        }
    }
}
