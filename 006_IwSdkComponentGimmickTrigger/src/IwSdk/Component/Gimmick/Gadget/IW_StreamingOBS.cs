using System.Collections.Generic;
using IwSdk.Component.Gimmick.Action;
using UnityEngine;

namespace IwSdk.Component.Gimmick.Gadget
{
    /// <summary>
    /// A monitor that shows a live stream. The client hands in the player that plays it
    /// (ControllerOBS); the floor UI offers obsDefaultURLs_ to choose from and the camera set-ups
    /// obsCameraActiveData_ to switch between.
    /// </summary>
    public class IW_StreamingOBS : IW_GimmickBase
    {
        //--------------------------------------------------------------
        // 配信を再生するプレイヤー（クライアントが設定）
        public interface IStreamingController
        {
            void BeginStreaming(string url);
        }

        // カメラの有効設定：activeObjects_ だけを有効にする
        [System.Serializable]
        public class CameraActiveData
        {
            public List<GameObject> activeObjects_ = new List<GameObject>();
        }

        //--------------------------------------------------------------
        public List<string> obsDefaultURLs_ = new List<string>();
        public List<CameraActiveData> obsCameraActiveData_ = new List<CameraActiveData>();
        public IW_GimmickAction_SetSelfieCamera obsSelfieCamera_ = null;   //配信に使う自撮りカメラ

        //--------------------------------------------------------------
        public IStreamingController ControllerOBS { get; set; } = null;

        //--------------------------------------------------------------
        // urlの配信を始める
        public void BeginStreamingOBS(string url)
        {
            ControllerOBS?.BeginStreaming(url);
        }
    }
}
