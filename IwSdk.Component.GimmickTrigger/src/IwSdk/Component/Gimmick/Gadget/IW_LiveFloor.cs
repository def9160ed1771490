using UnityEngine;

namespace IwSdk.Component.Gimmick.Gadget
{
    /// <summary>
    /// A live stage: the monitor that shows the stream and the timeline the show runs on, which
    /// the floor's operation UI controls.
    /// </summary>
    public class IW_LiveFloor : MonoBehaviour
    {
        //--------------------------------------------------------------
        public IW_StreamingOBS liveMonitorMovie_ = null;
        public IW_Timeline liveLiveTimeline_ = null;
    }
}
