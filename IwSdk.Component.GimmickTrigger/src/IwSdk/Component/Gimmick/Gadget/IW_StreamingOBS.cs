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
        public Camera SelfieCamera { get; private set; } = null;            //配信に使っている自撮りカメラ
        public RenderTexture MonitorTexture { get; private set; } = null;   //モニターに表示するカメラ映像

        //--------------------------------------------------------------
        // urlの配信を始める
        public void BeginStreamingOBS(string url)
        {
            // Does nothing until the client has set ControllerOBS.
            ControllerOBS?.BeginStreaming(url);
        }

        // 自撮りカメラを配信に使う
        public void SetSelfieCamera(Camera camera)
        {
            // Replaces any earlier camera. Passing null clears it.
            SelfieCamera = camera;
        }

        // 有効なターゲットテクスチャカメラのうち最初のものの映像をモニターに表示する
        public void SetMonitorRenderTexture(IW_GimmickAction_TargetTextureCameraActive act)
        {
            // Cleared first, so with no active camera MonitorTexture stays null rather than
            // keeping the previous texture.
            MonitorTexture = null;
            // Walks only as far as both lists reach, so cameras past the end of active count as
            // off. The first active camera wins.
            for (int i = 0; i < act.cameras.Count && i < act.active.Length; ++i)
            {
                if (act.cameras[i] != null && act.active[i])
                {
                    // A camera without a target texture gives null here and still ends the search.
                    MonitorTexture = act.cameras[i].targetTexture;
                    break;
                }
            }
        }
    }
}
