/*
 * Trigger cluster subtype that stores a KeyCode hidden from the inspector and has a reset override
 * that only runs the base reset.
 */
using IwSdk.Common.Constant;
using UnityEngine;

namespace IwSdk.Component.Gimmick.Trigger
{
    public class IW_GimmickTrigger_OnKeyDown : IW_GimmickTriggerCluster
    {
        //--------------------------------------------------------------
        [HideInInspector]
        public KeyCode key_;

        //--------------------------------------------------------------
        // リセット時にコール
        protected override void OnReset()
        {
            base.OnReset();
        }
    }
}
