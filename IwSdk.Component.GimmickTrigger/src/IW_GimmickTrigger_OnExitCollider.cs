/*
 * Trigger cluster subtype holding a target layer mask and a late-judge flag, which IsLateJudge
 * returns. Its reset override is empty, so the base OnReset is not run.
 */
using IwSdk.Common.Constant;
using UnityEngine;

namespace IwSdk.Component.Gimmick.Trigger
{
    public class IW_GimmickTrigger_OnExitCollider : IW_GimmickTriggerCluster
    {
        //--------------------------------------------------------------
        public LayerMask targetLayer_;                   //thisを侵入された側とした時の対象レイヤー
        [SerializeField]
        private bool lateJudge_ = false;        //処理順序を遅くして判定をとる

        //--------------------------------------------------------------
        public override bool IsLateJudge()
        {
            return lateJudge_;
        }

        //--------------------------------------------------------------
        // リセット時にコール
        protected override void OnReset()
        {
        }
    }
}
