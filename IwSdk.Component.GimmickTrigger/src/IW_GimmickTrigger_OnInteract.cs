/*
 * Trigger cluster subtype that adds only a reset override, which runs the base reset.
 */
using IwSdk.Common.Constant;

namespace IwSdk.Component.Gimmick.Trigger
{
    public class IW_GimmickTrigger_OnInteract : IW_GimmickTriggerCluster
    {
        //--------------------------------------------------------------
        // リセット時にコール
        protected override void OnReset()
        {
            base.OnReset();
        }
    }
}
