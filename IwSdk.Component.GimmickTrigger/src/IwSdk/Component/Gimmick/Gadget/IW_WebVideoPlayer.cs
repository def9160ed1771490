using IwSdk.Component.Area;
using UnityEngine;

namespace IwSdk.Component.Gimmick.Gadget
{
    /// <summary>
    /// A web video player on a monitor (MonitorName names it to the video client, MonitorMesh
    /// shows it). It plays while the avatar is within SettedDistance (or in its area), and keeps
    /// the times of the last shared operation so late comers seek to the same place.
    /// </summary>
    public class IW_WebVideoPlayer : IW_GimmickBase
    {
        //--------------------------------------------------------------
        [SerializeField] string monitorName_ = "";
        [SerializeField] MeshRenderer monitorMesh_ = null;
        [SerializeField] bool synchroPlay_ = false;         //再生を同期する
        [SerializeField] bool enableChromaKey_ = false;
        [SerializeField] Color chromaKeyColor_ = Color.green;
        [SerializeField] float chromaKeyColorNearDown_ = 0f;
        [SerializeField] float chromaKeyColorNearTop_ = 0f;
        [SerializeField] bool disableFullScreen_ = false;

        IW_WebVideoPlayerArea colliderArea_ = null;     //再生エリア

        //--------------------------------------------------------------
        public string MonitorName => monitorName_;
        public MeshRenderer MonitorMesh => monitorMesh_;
        public bool SynchroPlay => synchroPlay_;
        public bool EnableChromaKey => enableChromaKey_;
        public Color ChromaKeyColor => chromaKeyColor_;
        public float ChromaKeyColorNearDown => chromaKeyColorNearDown_;
        public float ChromaKeyColorNearTop => chromaKeyColorNearTop_;
        public bool DisableFullScreen => disableFullScreen_;

        public bool TryPlay { get; set; } = false;              //再生を試みた（範囲に入った）
        public float SettedDistance { get; set; } = 0f;         //再生する距離（0で距離判定なし）
        public bool AutoPlay { get; set; } = false;             //開始時に再生する
        public bool MovieSync { get; set; } = false;            //動画を同期する
        public bool DisableProgressBar { get; set; } = false;   //シークできない
        public double OnDemandOperateTime { get; set; } = 0;    //最後の操作の時刻
        public double OnDemandURLReloadtTime { get; set; } = 0; //URLを読み直した時刻
        public double LiveStreamingOperateTime { get; set; } = 0;   //ライブ配信を操作した時刻

        //--------------------------------------------------------------
        public void SetMonitorName(string name)
        {
            monitorName_ = name;
        }

        public void SetMonitorMesh(MeshRenderer mesh)
        {
            monitorMesh_ = mesh;
        }

        public void SetColliderArea(IW_WebVideoPlayerArea area)
        {
            colliderArea_ = area;
        }
    }
}
