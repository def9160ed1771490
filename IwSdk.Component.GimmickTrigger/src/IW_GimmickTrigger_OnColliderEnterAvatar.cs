/*
 * Trigger cluster subtype whose only state is the inspector flag lateJudge_, returned by
 * IsLateJudge. Its reset override is empty, so the base OnReset is not run when this trigger
 * resets.
 */
using IwSdk.Common.Constant;
using UnityEngine;

namespace IwSdk.Component.Gimmick.Trigger
{
    public class IW_GimmickTrigger_OnColliderEnterAvatar : IW_GimmickTriggerCluster
    {
        //--------------------------------------------------------------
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
