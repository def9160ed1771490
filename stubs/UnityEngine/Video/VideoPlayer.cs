// Part of the plain engine stand-in: VideoPlayer with no decoder. Prepare completes on the next frame; playing keeps
// the time running; a clip's length is what the clip says (a URL's is unknown: 0).
using System;
using UnityEngine.StandIn;

namespace UnityEngine.Video
{
    public enum VideoSource { VideoClip = 0, Url = 1 }
    public enum VideoRenderMode { CameraFarPlane = 0, CameraNearPlane = 1, RenderTexture = 2, MaterialOverride = 3, APIOnly = 4 }
    public enum VideoAspectRatio { NoScaling = 0, FitVertically = 1, FitHorizontally = 2, FitInside = 3, FitOutside = 4, Stretch = 5 }
    public enum VideoAudioOutputMode { None = 0, AudioSource = 1, Direct = 2, APIOnly = 3 }
    public enum VideoTimeSource { AudioDSPTimeSource = 0, GameTimeSource = 1 }
    public enum VideoTimeReference { Freerun = 0, InternalTime = 1, ExternalTime = 2 }

    public sealed class VideoClip : Object
    {
        public string originalPath { get; internal set; } = "";
        public ulong frameCount { get; internal set; }
        public double frameRate { get; internal set; } = 30;
        public double length { get; internal set; }
        public uint width { get; internal set; }
        public uint height { get; internal set; }
        public ushort audioTrackCount { get { return 0; } }
    }

    public sealed class VideoPlayer : Behaviour
    {
        public delegate void EventHandler(VideoPlayer source);
        public delegate void ErrorEventHandler(VideoPlayer source, string message);
        public delegate void FrameReadyEventHandler(VideoPlayer source, long frameIdx);
        public delegate void TimeEventHandler(VideoPlayer source, double seconds);

        public event EventHandler prepareCompleted;
        public event EventHandler loopPointReached;
        public event EventHandler started;
        public event EventHandler frameDropped;
        public event ErrorEventHandler errorReceived;
        public event EventHandler seekCompleted;
        public event TimeEventHandler clockResyncOccurred;
        public event FrameReadyEventHandler frameReady;

        [NonSerialized] bool m_Prepared, m_Preparing, m_Playing, m_Paused, m_Hooked;
        [NonSerialized] double m_Time, m_LastTick;
        readonly bool[] m_Mute = new bool[8];
        readonly float[] m_Volume = { 1f, 1f, 1f, 1f, 1f, 1f, 1f, 1f };

        public VideoSource source { get; set; } = VideoSource.VideoClip;
        public string url { get; set; } = "";
        public VideoClip clip { get; set; }
        public VideoRenderMode renderMode { get; set; } = VideoRenderMode.MaterialOverride;
        public Camera targetCamera { get; set; }
        public RenderTexture targetTexture { get; set; }
        public Renderer targetMaterialRenderer { get; set; }
        public string targetMaterialProperty { get; set; } = "_MainTex";
        public VideoAspectRatio aspectRatio { get; set; } = VideoAspectRatio.FitHorizontally;
        public float targetCameraAlpha { get; set; } = 1f;
        public Video3DLayout targetCamera3DLayout { get; set; }
        public VideoAudioOutputMode audioOutputMode { get; set; } = VideoAudioOutputMode.Direct;
        /// <summary>
        /// Nothing here reads this flag, so a player never starts by itself; Unity starts playback
        /// when the component awakes and the flag is true.
        /// </summary>
        public bool playOnAwake { get; set; } = true;
        public bool waitForFirstFrame { get; set; } = true;
        public bool isLooping { get; set; }
        public bool skipOnDrop { get; set; } = true;
        /// <summary>
        /// frameReady, frameDropped and clockResyncOccurred are never raised by this stub, whatever
        /// this flag says; Unity raises frameReady for each new frame when it is set.
        /// </summary>
        public bool sendFrameReadyEvents { get; set; }
        public float playbackSpeed { get; set; } = 1f;
        public VideoTimeSource timeSource { get; set; } = VideoTimeSource.GameTimeSource;
        public VideoTimeReference timeReference { get; set; }
        public double externalReferenceTime { get; set; }
        public bool isPrepared { get { return m_Prepared; } }
        public bool isPlaying { get { return m_Playing && !m_Paused; } }
        public bool isPaused { get { return m_Paused; } }
        public bool canSetTime { get { return true; } }
        public bool canSetSkipOnDrop { get { return true; } }
        public bool canSetPlaybackSpeed { get { return true; } }
        public bool canSetTimeSource { get { return true; } }
        public bool canStep { get { return true; } }
        public bool canSetDirectAudioVolume { get { return true; } }
        public double length { get { return source == VideoSource.VideoClip && clip != null ? clip.length : 0; } }
        public double frameRate { get { return source == VideoSource.VideoClip && clip != null ? clip.frameRate : 0; } }
        public ulong frameCount { get { return (ulong)(length * frameRate); } }
        public long frame { get { return (long)(m_Time * frameRate); } set { time = frameRate > 0 ? value / frameRate : 0; } }
        public double clockTime { get { return m_Time; } }
        public uint width { get { return clip != null ? clip.width : 0; } }
        public uint height { get { return clip != null ? clip.height : 0; } }
        /// <summary>
        /// Gives targetTexture once prepared, so it is null in APIOnly mode; Unity's texture is the
        /// player's own internal texture holding the current frame.
        /// </summary>
        public Texture texture { get { return m_Prepared ? (Texture)targetTexture : null; } }
        public ushort audioTrackCount { get { return 0; } }
        public ushort controlledAudioTrackCount { get; set; }
        public static ushort controlledAudioTrackMaxCount { get { return 64; } }

        public double time
        {
            get { return m_Time; }
            // seekCompleted fires synchronously inside this setter, even when the time is
            // unchanged; Unity seeks asynchronously and raises it once the seek finishes.
            set { m_Time = Math.Max(0, value); seekCompleted?.Invoke(this); }
        }

        void Hook()
        {
            if (m_Hooked) return;
            m_Hooked = true;
            m_LastTick = Time.timeAsDouble;
            EngineLoop.AddFrameHook(Tick);
        }

        bool Tick()
        {
            if (m_destroyed) { m_Hooked = false; return false; }
            if (m_Preparing)
            {
                m_Preparing = false;
                if (source == VideoSource.Url && string.IsNullOrEmpty(url)) { errorReceived?.Invoke(this, "No URL specified"); m_Hooked = false; return false; }
                if (source == VideoSource.VideoClip && clip == null) { errorReceived?.Invoke(this, "No clip specified"); m_Hooked = false; return false; }
                m_Prepared = true;
                prepareCompleted?.Invoke(this);
                if (m_Playing) started?.Invoke(this);
            }
            double now = Time.timeAsDouble;
            if (isPlaying)
            {
                m_Time += (now - m_LastTick) * playbackSpeed;
                double len = length;
                if (len > 0 && m_Time >= len)
                {
                    loopPointReached?.Invoke(this);
                    if (isLooping) m_Time %= len;
                    else { m_Time = len; m_Playing = false; }
                }
            }
            m_LastTick = now;
            if (!m_Playing && !m_Preparing) { m_Hooked = false; return false; }
            return true;
        }

        public void Prepare()
        {
            if (m_Prepared) { prepareCompleted?.Invoke(this); return; }
            m_Preparing = true;
            Hook();
        }

        public void Play()
        {
            bool wasPrepared = m_Prepared;
            m_Paused = false;
            m_Playing = true;
            if (!m_Prepared) Prepare();
            Hook();
            if (wasPrepared) started?.Invoke(this);
        }

        public void Pause() { if (m_Playing) m_Paused = true; }

        public void Stop()
        {
            m_Playing = m_Paused = m_Prepared = m_Preparing = false;
            m_Time = 0;
        }

        public void StepForward() { if (frameRate > 0) m_Time += 1.0 / frameRate; }
        public void SetDirectAudioMute(ushort trackIndex, bool mute) { if (trackIndex < m_Mute.Length) m_Mute[trackIndex] = mute; }
        public bool GetDirectAudioMute(ushort trackIndex) { return trackIndex < m_Mute.Length && m_Mute[trackIndex]; }
        public void SetDirectAudioVolume(ushort trackIndex, float volume) { if (trackIndex < m_Volume.Length) m_Volume[trackIndex] = volume; }
        public float GetDirectAudioVolume(ushort trackIndex) { return trackIndex < m_Volume.Length ? m_Volume[trackIndex] : 1f; }
        /// <summary>
        /// Track enabling is ignored, every track reports as enabled, and no track has a language
        /// code or channels; Unity keeps the per-track setting.
        /// </summary>
        public void EnableAudioTrack(ushort trackIndex, bool enabled) { }
        public bool IsAudioTrackEnabled(ushort trackIndex) { return true; }
        public string GetAudioLanguageCode(ushort trackIndex) { return ""; }
        public ushort GetAudioChannelCount(ushort trackIndex) { return 0; }
    }

    public enum Video3DLayout { No3D = 0, SideBySide3D = 1, OverUnder3D = 2 }
}
