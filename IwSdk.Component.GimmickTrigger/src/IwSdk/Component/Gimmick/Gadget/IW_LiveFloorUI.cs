using UnityEngine;

namespace IwSdk.Component.Gimmick.Gadget
{
    /// <summary>
    /// The operation UI of a live stage: which stream monitor (obsGimmick_) its URL and camera
    /// lists come from.
    /// </summary>
    public class IW_LiveFloorUI : IW_BaseGimmickUI
    {
        //--------------------------------------------------------------
        public IW_StreamingOBS obsGimmick_ = null;
    }
}
