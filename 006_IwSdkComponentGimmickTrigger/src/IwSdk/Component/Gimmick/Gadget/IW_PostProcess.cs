using UnityEngine;

namespace IwSdk.Component.Gimmick.Gadget
{
    /// <summary>
    /// A post-process volume gimmick: its post-process actions change the volume on its object.
    /// </summary>
    public class IW_PostProcess : IW_GimmickBase
    {
        //--------------------------------------------------------------
    }
}
