/*
 * Trigger cluster subtype holding a target layer mask and a late-judge flag, which IsLateJudge
 * returns. On reset it runs the base reset, then looks up the attached gimmick and logs a warning
 * if that object has no Rigidbody.
 */
using IwSdk.Common.Constant;
using UnityEngine;

namespace IwSdk.Component.Gimmick.Trigger
{
    public class IW_GimmickTrigger_OnEnterCollider : IW_GimmickTriggerCluster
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
            base.OnReset();

            // If no gimmick is found, the Rigidbody check is skipped and the reset completes
            // without a warning.
            var gimmick = FindGimmickBaseAttached(transform);
            if (gimmick != null && gimmick.GetComponent<Rigidbody>() == null)
            {
                Debug.LogWarning("Rigidbodyがアタッチされていません");
            }
        }
    }
}
