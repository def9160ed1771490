/*
 * Trigger cluster subtype with a settable AlreadyExec flag that starts false; its reset override
 * only runs the base reset.
 */
using IwSdk.Common.Constant;

namespace IwSdk.Component.Gimmick.Trigger
{
    public class IW_GimmickTrigger_OnAuto : IW_GimmickTriggerCluster
    {
        public bool AlreadyExec { get; set; } = false;

        //--------------------------------------------------------------
        // リセット時にコール
        protected override void OnReset()
        {
            base.OnReset();
        }
    }
}
