// Part of the plain engine stand-in: Timeline assets, tracks and clips (plain data; a track mixes its clips' playables,
// which the PlayableDirector weighs by its time, see Playables.cs).
using System;
using System.Collections.Generic;
using UnityEngine.Playables;

namespace UnityEngine.Timeline
{
    [Flags]
    public enum ClipCaps { None = 0, Looping = 1, Extrapolation = 2, ClipIn = 4, SpeedMultiplier = 8, Blending = 16, AutoScale = 40, All = -1 }

    [Flags]
    public enum TrackBindingFlags { None = 0, AllowCreateComponent = 1, All = 1 }

    public interface ITimelineClipAsset { ClipCaps clipCaps { get; } }

    public interface IPropertyCollector
    {
        void PushActiveGameObject(GameObject gameObject);
        void PopActiveGameObject();
        void AddFromClip(AnimationClip clip);
        void AddFromClips(IEnumerable<AnimationClip> clips);
        void AddFromName<T>(string name) where T : Component;
        void AddFromName(string name);
        void AddFromClip(GameObject obj, AnimationClip clip);
        void AddFromClips(GameObject obj, IEnumerable<AnimationClip> clips);
        void AddFromName<T>(GameObject obj, string name) where T : Component;
        void AddFromName(GameObject obj, string name);
        void AddFromName(Component component, string name);
        void AddFromComponent(GameObject obj, Component component);
        void AddObjectProperties(Object obj, AnimationClip clip);
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class TrackColorAttribute : Attribute
    {
        public Color color { get; }
        public TrackColorAttribute(float r, float g, float b) { color = new Color(r, g, b); }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class TrackClipTypeAttribute : Attribute
    {
        public readonly Type inspectedType;
        public readonly bool allowAutoCreate;
        public TrackClipTypeAttribute(Type clipClass) { inspectedType = clipClass; allowAutoCreate = true; }
        public TrackClipTypeAttribute(Type clipClass, bool allowAutoCreate) { inspectedType = clipClass; this.allowAutoCreate = allowAutoCreate; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class TrackBindingTypeAttribute : Attribute
    {
        public readonly Type type;
        public readonly TrackBindingFlags flags;
        public TrackBindingTypeAttribute(Type type) { this.type = type; flags = TrackBindingFlags.All; }
        public TrackBindingTypeAttribute(Type type, TrackBindingFlags flags) { this.type = type; this.flags = flags; }
    }

    [Serializable]
    public class TimelineClip
    {
        public double start { get; set; }
        public double duration { get; set; } = 5;
        public double end { get { return start + duration; } }
        public double clipIn { get; set; }
        public double timeScale { get; set; } = 1;
        public string displayName { get; set; }
        public Object asset { get; set; }
        public TrackAsset parentTrack { get; internal set; }
        public double easeInDuration { get; set; }
        public double easeOutDuration { get; set; }
    }

    [Serializable]
    public abstract class TrackAsset : PlayableAsset
    {
        readonly List<TimelineClip> m_Clips = new List<TimelineClip>();

        public bool muted { get; set; }
        /// <summary>
        /// Only the track's own flag is read here, unlike Unity, where this is also true when a
        /// parent group track is muted; tracks here have the timeline itself as parent.
        /// </summary>
        public bool mutedInHierarchy { get { return muted; } }
        public TimelineAsset timelineAsset { get; internal set; }
        public PlayableAsset parent { get; internal set; }
        public double start { get { double s = double.PositiveInfinity; foreach (var c in m_Clips) s = Math.Min(s, c.start); return m_Clips.Count == 0 ? 0 : s; } }
        public double end { get { double e = 0; foreach (var c in m_Clips) e = Math.Max(e, c.end); return e; } }
        public override double duration { get { return end - start; } }
        public bool hasClips { get { return m_Clips.Count > 0; } }

        public IEnumerable<TimelineClip> GetClips() { return m_Clips.ToArray(); }
        internal List<TimelineClip> Clips { get { return m_Clips; } }

        public TimelineClip CreateDefaultClip()
        {
            var c = new TimelineClip { parentTrack = this, start = end };
            m_Clips.Add(c);
            return c;
        }

        public virtual Playable CreateTrackMixer(PlayableGraph graph, GameObject go, int inputCount) { return Playable.Create(graph, inputCount); }

        // the track's playable: its mixer with each clip's playable as an input
        public override Playable CreatePlayable(PlayableGraph graph, GameObject go)
        {
            var mixer = CreateTrackMixer(graph, go, m_Clips.Count);
            if (mixer.GetHandle().IsValid()) mixer.GetHandle().m_Node.track = this;
            for (int i = 0; i < m_Clips.Count; i++)
            {
                if (m_Clips[i].asset is IPlayableAsset a)
                {
                    var p = a.CreatePlayable(graph, go);
                    if (p.GetHandle().IsValid()) mixer.ConnectInput(i, p, 0, 0f);
                }
            }
            return mixer;
        }

        /// <summary>
        /// Empty in this stub, so nothing is collected, unlike Unity, whose default passes the
        /// collector on to each clip asset that implements IPropertyPreview.
        /// </summary>
        public virtual void GatherProperties(PlayableDirector director, IPropertyCollector driver) { }
        /// <summary>
        /// Always empty here, unlike Unity, which returns a group track's subtracks.
        /// </summary>
        public IEnumerable<TrackAsset> GetChildTracks() { return new TrackAsset[0]; }
    }

    [Serializable]
    public class TimelineAsset : PlayableAsset
    {
        public enum DurationMode { BasedOnClips = 0, FixedLength = 1 }

        readonly List<TrackAsset> m_Tracks = new List<TrackAsset>();

        public DurationMode durationMode { get; set; }
        public double fixedDuration { get; set; }
        public double frameRate { get; set; } = 60;
        /// <summary>
        /// Output and root tracks are the same flat list in this stub, unlike Unity, where output
        /// tracks leave out group tracks and include nested ones.
        /// </summary>
        public int outputTrackCount { get { return m_Tracks.Count; } }
        public int rootTrackCount { get { return m_Tracks.Count; } }

        public override double duration
        {
            get
            {
                if (durationMode == DurationMode.FixedLength) return fixedDuration;
                double e = 0;
                foreach (var t in m_Tracks) e = Math.Max(e, t.end);
                return e;
            }
        }

        public TrackAsset GetOutputTrack(int index) { return m_Tracks[index]; }
        public IEnumerable<TrackAsset> GetOutputTracks() { return m_Tracks.ToArray(); }
        public TrackAsset GetRootTrack(int index) { return m_Tracks[index]; }
        public IEnumerable<TrackAsset> GetRootTracks() { return m_Tracks.ToArray(); }

        public T CreateTrack<T>(string name) where T : TrackAsset, new()
        {
            var t = CreateInstance<T>();
            t.name = name;
            t.timelineAsset = this;
            t.parent = this;
            m_Tracks.Add(t);
            return t;
        }

        public bool DeleteTrack(TrackAsset track) { return m_Tracks.Remove(track); }

        // A timeline asset file (or a bundle's asset) gives its length and tracks, each with its type, name and clips, a
        // clip with its times and its asset in the asset file's form:
        //   {"m_Script": "UnityEngine.Timeline.TimelineAsset", "durationMode": 1, "fixedDuration": 3, "tracks": [{"m_Script":
        //    "TrackType", "name": "Light", "clips": [{"start": 0, "duration": 2, "asset": {"m_Script": "ClipType", ...}}]}]}
        class Length { public DurationMode durationMode; public double fixedDuration; }
        class TrackHeader { public string m_Script, name; }
        class ClipTimes { public double start, duration = 5, easeInDuration, easeOutDuration; }

        internal void Read(string json, string where)
        {
            var length = JsonUtility.FromJson<Length>(json);
            durationMode = length.durationMode;
            fixedDuration = length.fixedDuration;
            if (!PrefabAsset.Members(json).TryGetValue("tracks", out var tracks)) return;
            foreach (var t in PrefabAsset.Items(tracks))
            {
                var h = JsonUtility.FromJson<TrackHeader>(t);
                if (!(CreateInstance(h.m_Script) is TrackAsset track)) { Debug.LogWarning("Resources: " + where + " names no track type (\"" + h.m_Script + "\")"); continue; }
                track.name = h.name;
                track.timelineAsset = this;
                track.parent = this;
                m_Tracks.Add(track);
                if (!PrefabAsset.Members(t).TryGetValue("clips", out var clips)) continue;
                foreach (var c in PrefabAsset.Items(clips))
                {
                    var times = JsonUtility.FromJson<ClipTimes>(c);
                    var clip = track.CreateDefaultClip();
                    clip.start = times.start;
                    clip.duration = times.duration;
                    clip.easeInDuration = times.easeInDuration;
                    clip.easeOutDuration = times.easeOutDuration;
                    if (PrefabAsset.Members(c).TryGetValue("asset", out var asset)) clip.asset = ScriptableObjectAsset.FromJson(asset, h.name, where);
                }
            }
        }

        public override Playable CreatePlayable(PlayableGraph graph, GameObject go)
        {
            var root = Playable.Create(graph, m_Tracks.Count);
            for (int i = 0; i < m_Tracks.Count; i++)
                if (!m_Tracks[i].muted) root.ConnectInput(i, m_Tracks[i].CreatePlayable(graph, go), 0, 1f);
            return root;
        }
    }
}
