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
    /// for a plain monitor); the player does not need it.
    /// </summary>
    public IW_StreamingOBS.IStreamingController SetupOBStoControllerUMP(IW_StreamingOBS obs, MonoBehaviour ui)
    {
        videoPlayer_ = obs.GetComponentInChildren<VideoPlayer>(true);
        if (videoPlayer_ == null)
        {
            videoPlayer_ = obs.gameObject.AddComponent<VideoPlayer>();
        }
        videoPlayer_.playOnAwake = false;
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
