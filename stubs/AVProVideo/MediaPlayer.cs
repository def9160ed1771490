// Stand-in for AVPro Video's MediaPlayer, ApplyToMesh, DisplayUGUI and the demos' MediaPlayerUI (RenderHeads.Media.AVProVideo).
// Nothing is decoded, drawn or heard: the player keeps a playback clock that runs on the engine's frames while
// playing, with pause, stop, rewind, seek and loop. The duration of a local MP4/MOV file is read from its
// movie header ('mvhd' box); an http(s) URL's from the header of its download (on a worker thread), known from the
// first frame after it has come in, as a player learns it on loading; for any other media it stays unknown (0).
using System;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using UnityEngine;

namespace RenderHeads.Media.AVProVideo
{
    public enum MediaPathType
    {
        AbsolutePathOrURL,
        RelativeToProjectFolder,
        RelativeToStreamingAssetsFolder,
        RelativeToDataFolder,
        RelativeToPersistentDataFolder,
    }

    public interface IMediaControl
    {
        bool IsPlaying();
        bool IsPaused();
        bool IsFinished();
        double GetCurrentTime();
        void Pause();
        void Stop();
        void Rewind();
        void Seek(double time);
    }

    public interface IMediaInfo
    {
        /// <summary>Length of the media in seconds, 0 while unknown.</summary>
        double GetDuration();
    }

    public class MediaPlayer : MonoBehaviour, IMediaControl, IMediaInfo
    {
        private string mediaPath;
        private double duration;
        private double currentTime;
        private bool playing;
        private bool paused;
        private bool finished;
        private Task<double> loading;

        public bool Loop { get; set; }
        public float AudioVolume { get; set; } = 1f;

        public IMediaControl Control { get { return this; } }
        public IMediaInfo Info { get { return this; } }

        public bool OpenMedia(MediaPathType pathType, string path, bool autoPlay = true)
        {
            mediaPath = ResolvePath(pathType, path);
            duration = ReadDuration(mediaPath);
            string url = mediaPath;
            loading = url != null && (url.StartsWith("http://") || url.StartsWith("https://")) ? Task.Run(() => DownloadDuration(url)) : null;
            currentTime = 0;
            playing = false;
            paused = false;
            finished = false;
            if (autoPlay) {
                Play();
            }
            return !string.IsNullOrEmpty(mediaPath);
        }

        public void Play()
        {
            if (mediaPath == null) {
                return;
            }
            playing = true;
            paused = false;
            finished = false;
        }

        /// <summary>Moves to the live edge of a stream: the end of the known length (a stream of unknown length stays).</summary>
        public void SeekToLiveTime(double offset)
        {
            if (duration > 0) {
                Seek(Math.Max(0, duration - offset));
            }
        }

        public bool IsPlaying() { return playing; }
        public bool IsPaused() { return paused; }
        public bool IsFinished() { return finished; }
        public double GetCurrentTime() { return currentTime; }
        public double GetDuration() { return duration; }

        public void Pause()
        {
            if (playing) {
                playing = false;
                paused = true;
            }
        }

        public void Stop()
        {
            playing = false;
            paused = false;
        }

        public void Rewind()
        {
            Seek(0);
        }

        public void Seek(double time)
        {
            currentTime = duration > 0 ? Math.Min(Math.Max(0, time), duration) : Math.Max(0, time);
            finished = false;
        }

        private void Update()
        {
            if (loading != null && loading.IsCompleted) {
                duration = loading.Result;
                loading = null;
            }
            if (!playing) {
                return;
            }
            currentTime += Time.deltaTime;
            if (duration > 0 && currentTime >= duration) {
                if (Loop) {
                    currentTime %= duration;
                }
                else {
                    currentTime = duration;
                    playing = false;
                    finished = true;
                }
            }
        }

        private static string ResolvePath(MediaPathType pathType, string path)
        {
            if (string.IsNullOrEmpty(path)) {
                return null;
            }
            switch (pathType) {
                case MediaPathType.RelativeToStreamingAssetsFolder: return Path.Combine(Application.streamingAssetsPath, path);
                case MediaPathType.RelativeToDataFolder: return Path.Combine(Application.dataPath, path);
                case MediaPathType.RelativeToPersistentDataFolder: return Path.Combine(Application.persistentDataPath, path);
                default: return path;
            }
        }

        /// <summary>Seconds from the 'mvhd' box of a local MP4/MOV file; 0 for URLs and other files.</summary>
        private static double ReadDuration(string path)
        {
            if (path == null) {
                return 0;
            }
            if (path.StartsWith("file://", StringComparison.OrdinalIgnoreCase)) {
                path = new Uri(path).LocalPath;
            }
            if (path.Contains("://") || !File.Exists(path)) {
                return 0;
            }
            try {
                using (var reader = new BinaryReader(File.OpenRead(path))) {
                    return FindMovieHeader(reader, reader.BaseStream.Length);
                }
            }
            catch (IOException) {
                return 0;
            }
        }

        private static double DownloadDuration(string url)
        {
            try {
                using (var web = new System.Net.WebClient())
                using (var reader = new BinaryReader(new MemoryStream(web.DownloadData(url)))) {
                    return FindMovieHeader(reader, reader.BaseStream.Length);
                }
            }
            catch (Exception e) when (e is System.Net.WebException || e is IOException) {
                return 0;
            }
        }

        private static double FindMovieHeader(BinaryReader reader, long end)
        {
            while (reader.BaseStream.Position + 8 <= end) {
                long start = reader.BaseStream.Position;
                long size = ReadUInt32(reader);
                string type = Encoding.ASCII.GetString(reader.ReadBytes(4));
                if (size == 1) {
                    size = (long)ReadUInt64(reader);
                }
                else if (size == 0) {
                    size = end - start;
                }
                if (size < 8) {
                    return 0;
                }
                if (type == "moov") {
                    return FindMovieHeader(reader, start + size);
                }
                if (type == "mvhd") {
                    byte version = reader.ReadByte();
                    reader.ReadBytes(3);
                    if (version == 1) {
                        reader.ReadBytes(16);
                        uint scale = ReadUInt32(reader);
                        ulong length = ReadUInt64(reader);
                        return scale == 0 ? 0 : (double)length / scale;
                    }
                    reader.ReadBytes(8);
                    uint timeScale = ReadUInt32(reader);
                    uint units = ReadUInt32(reader);
                    return timeScale == 0 ? 0 : (double)units / timeScale;
                }
                reader.BaseStream.Position = start + size;
            }
            return 0;
        }

        private static uint ReadUInt32(BinaryReader reader)
        {
            byte[] b = reader.ReadBytes(4);
            return b.Length < 4 ? 0u : (uint)(b[0] << 24 | b[1] << 16 | b[2] << 8 | b[3]);
        }

        private static ulong ReadUInt64(BinaryReader reader)
        {
            return (ulong)ReadUInt32(reader) << 32 | ReadUInt32(reader);
        }
    }

    /// <summary>Shows a player's frames on the mesh of its object (nothing is drawn here).</summary>
    public class ApplyToMesh : MonoBehaviour
    {
        public MediaPlayer Player { get; set; }
        public Texture DefaultTexture { get; set; }
    }

    /// <summary>Shows a media player's picture on a UI canvas (nothing is drawn here).</summary>
    public class DisplayUGUI : MonoBehaviour
    {
        public MediaPlayer Player { get; set; }
    }
}

namespace RenderHeads.Media.AVProVideo.Demos
{
    /// <summary>The demos' player controls, bound to a media player.</summary>
    public class MediaPlayerUI : MonoBehaviour
    {
        public MediaPlayer _mediaPlayer;
    }
}
