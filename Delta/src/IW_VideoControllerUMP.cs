using Delta.VtClient.Gimmick;
using IwSdk.Component.Gimmick.Gadget;
using UnityEngine;
using UnityEngine.Video;

/// <summary>
/// Plays the live stream of an OBS monitor (IW_StreamingOBS) on the monitor's video player. The
/// monitor is handed this component as its controller.
/// </summary>
public class IW_VideoControllerUMP : MonoBehaviour, IW_StreamingOBS.IStreamingController
{
    private VideoPlayer videoPlayer_;

    /// <summary>
    /// Takes the monitor's first video player (one is added when it has none) and returns this
    /// component as the monitor's controller. ui is the operator panel the set-up comes from (none
    /// for a plain monitor): its addresses stream on the monitor as a URL action sets them, a camera set-up
    /// makes its objects the active ones and the other set-ups' inactive, and the bust-up button runs
    /// the monitor's selfie-camera action.
    /// </summary>
    public IW_StreamingOBS.IStreamingController SetupOBStoControllerUMP(IW_StreamingOBS obs, MonoBehaviour ui)
    {
        videoPlayer_ = obs.GetComponentInChildren<VideoPlayer>(true);
        if (videoPlayer_ == null)
        {
            videoPlayer_ = obs.gameObject.AddComponent<VideoPlayer>();
        }
        videoPlayer_.playOnAwake = false;
        if (ui is IW_BridgeGimmickLiveFloorUI panel)
        {
            panel.funcSendURL_ = url => IW_BridgeGimmick.instance.SetURL(obs, url);
            panel.funcCameraSet_ = data =>
            {
                obs.obsCameraActiveData_.ForEach(set => set.activeObjects_.ForEach(o => o.SetActive(false)));
                data.activeObjects_.ForEach(o => o.SetActive(true));
            };
            panel.funcSelfieCamera = () => IW_BridgeGimmick.instance.SelfieCamera(obs.obsSelfieCamera_);
        }
        return this;
    }

    /// <summary>
    /// Plays the stream at url from its start.
    /// </summary>
    public void BeginStreaming(string url)
    {
        if (videoPlayer_ == null || string.IsNullOrEmpty(url))
        {
            return;
        }
        videoPlayer_.Stop();
        videoPlayer_.source = VideoSource.Url;
        videoPlayer_.url = url;
        videoPlayer_.Play();
    }
}
