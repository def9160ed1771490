using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Video;

namespace Delta.VtClient.Gimmick.VideoPlayerAction
{
    /// <summary>
    /// Plays a world's video gimmick on its VideoPlayer: the clips set on the gimmick's players, or any URL
    /// (a clip's local buffer copy). Keeps the screen's own texture so it can be put back when playback stops.
    /// </summary>
    public class IW_VideoController : MonoBehaviour
    {
        #region メンバー変数
        private VideoPlayer videoPlayer_;
        private List<VideoClip> videoClips_ = new List<VideoClip>();
        private int playIndex_ = -1;
        private double startPlayPos_ = 0;
        private bool isPause_ = false;
        private bool isAnyUrlPlay_ = false;
        private string playAnyVideoPath_ = null;
        private Texture backupTexture_ = null;
        #endregion

        #region プロパティ
        public bool IsPause { get { return isPause_; } }
        public bool IsAnyUrlPlay { get { return isAnyUrlPlay_; } }
        public string PlayAnyVideoPath { get { return playAnyVideoPath_; } }
        #endregion

        #region メソッド
        /// <summary>
        /// Collects the clips of the gimmick's players, takes the first player for playback (not playing on
        /// awake) and keeps the texture its screen shows before any video.
        /// </summary>
        public void SetVideoClip()
        {
            videoClips_.Clear();
            VideoPlayer[] players = GetComponentsInChildren<VideoPlayer>(true);
            foreach (VideoPlayer player in players)
            {
                if (player.clip != null)
                {
                    videoClips_.Add(player.clip);
                }
            }
            videoPlayer_ = players.Length > 0 ? players[0] : gameObject.AddComponent<VideoPlayer>();
            videoPlayer_.playOnAwake = false;

            Renderer renderer = videoPlayer_.targetMaterialRenderer;
            if (renderer != null && renderer.sharedMaterial != null && renderer.sharedMaterial.HasProperty(videoPlayer_.targetMaterialProperty))
            {
                backupTexture_ = renderer.sharedMaterial.GetTexture(videoPlayer_.targetMaterialProperty);
            }
        }

        /// <summary>
        /// Stops what the scene started playing on awake.
        /// </summary>
        public void StopPlayAwake()
        {
            if (videoPlayer_ == null)
            {
                videoPlayer_ = GetComponentInChildren<VideoPlayer>(true);
            }
            if (videoPlayer_ != null)
            {
                videoPlayer_.Stop();
            }
            isPause_ = false;
        }

        /// <summary>
        /// The position the next Play starts from.
        /// </summary>
        public void SetStartPlayPos(double time)
        {
            startPlayPos_ = time;
        }

        /// <summary>
        /// Resumes a paused video, else plays the current clip (the first one when none was played).
        /// </summary>
        public void Play()
        {
            if (videoPlayer_ == null)
            {
                return;
            }
            if (isPause_)
            {
                isPause_ = false;
                videoPlayer_.Play();
                return;
            }
            if (isAnyUrlPlay_ && !string.IsNullOrEmpty(playAnyVideoPath_))
            {
                Play(playAnyVideoPath_);
                return;
            }
            Play(playIndex_ < 0 ? 0 : playIndex_);
        }

        /// <summary>
        /// Plays a file or URL.
        /// </summary>
        public void Play(string path)
        {
            if (videoPlayer_ == null || string.IsNullOrEmpty(path))
            {
                return;
            }
            isAnyUrlPlay_ = true;
            playAnyVideoPath_ = path;
            isPause_ = false;
            videoPlayer_.source = VideoSource.Url;
            videoPlayer_.url = path;
            videoPlayer_.time = startPlayPos_;
            videoPlayer_.Play();
        }

        /// <summary>
        /// Plays the clip at the index (wrapped into the clip list).
        /// </summary>
        public void Play(int index)
        {
            if (videoPlayer_ == null || videoClips_.Count == 0)
            {
                return;
            }
            playIndex_ = SelectVideoIdx(playIndex_, index);
            isAnyUrlPlay_ = false;
            playAnyVideoPath_ = null;
            isPause_ = false;
            videoPlayer_.source = VideoSource.VideoClip;
            videoPlayer_.clip = videoClips_[playIndex_];
            videoPlayer_.time = startPlayPos_;
            videoPlayer_.Play();
        }

        public void Stop()
        {
            isPause_ = false;
            if (videoPlayer_ != null)
            {
                videoPlayer_.Stop();
            }
        }

        public void Pause()
        {
            if (videoPlayer_ != null && videoPlayer_.isPlaying)
            {
                videoPlayer_.Pause();
                isPause_ = true;
            }
        }

        public void Prev()
        {
            Play(SelectVideoIdx(playIndex_, playIndex_ - 1));
        }

        public void Next()
        {
            Play(SelectVideoIdx(playIndex_, playIndex_ + 1));
        }

        /// <summary>
        /// The clip index to move to: next wrapped into the clip list, or current when there are no clips.
        /// </summary>
        public int SelectVideoIdx(int current, int next)
        {
            int count = videoClips_.Count;
            if (count == 0)
            {
                return current;
            }
            return ((next % count) + count) % count;
        }

        /// <summary>
        /// Puts the screen's own texture back in place of the video.
        /// </summary>
        public void BackupRestoreRenderTexture()
        {
            if (videoPlayer_ == null)
            {
                return;
            }
            Renderer renderer = videoPlayer_.targetMaterialRenderer;
            if (renderer != null && renderer.sharedMaterial != null && renderer.sharedMaterial.HasProperty(videoPlayer_.targetMaterialProperty))
            {
                renderer.sharedMaterial.SetTexture(videoPlayer_.targetMaterialProperty, backupTexture_);
            }
        }
        #endregion
    }
}
