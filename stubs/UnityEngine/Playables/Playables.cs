// Part of the plain engine stand-in: Playables (graphs of playable nodes with inputs, weights and behaviours) and the
// PlayableDirector (play state and time; a timeline is played: each frame every clip gets its weight and local time from
// the director's time and each track's mixer processes the frame with the object the track is bound to). A scene's
// director is serialized with its timeline and bindings: {"m_Script": "UnityEngine.Playables.PlayableDirector",
// "m_SceneBindings": [{"key": "<track name>"}], "m_Refs": {"m_PlayableAsset": "@<asset>", "m_SceneBindings": [{"value": "<path>"}]}}.
using System;
using System.Collections.Generic;
using UnityEngine.StandIn;

namespace UnityEngine.Playables
{
    /// <summary>
    /// Keeps each graph as managed lists of nodes holding inputs, weights, time, speed and a
    /// behaviour; handles and playables only wrap a node, and the extension methods read or write
    /// it, throwing once the node is destroyed. A PlayableDirector builds its graph from its asset
    /// on Play or Evaluate. It keeps its own time against the game clock, and while playing it
    /// registers a frame hook that advances that time and evaluates the graph. For a timeline
    /// asset, each track mixer's clip weights and local times come from the director's time and its
    /// behaviours receive the track's bound object; for any other asset, every valid node is
    /// prepared and processed in creation order.
    /// </summary>
    public enum PlayState { Paused = 0, Playing = 1, Delayed = 2 }
    public enum DirectorWrapMode { Hold = 0, Loop = 1, None = 2 }
    public enum DirectorUpdateMode { DSPClock = 0, GameTime = 1, UnscaledGameTime = 2, Manual = 3 }
    public enum PlayableTraversalMode { Mix = 0, Passthrough = 1 }
    public enum DataStreamType { Animation = 0, Audio = 1, Texture = 2, None = 3 }

    public struct FrameData
    {
        public enum EvaluationType { Evaluate = 0, Playback = 1 }
        public ulong frameId { get; internal set; }
        public float deltaTime { get; internal set; }
        public float weight { get; internal set; }
        public float effectiveWeight { get { return weight; } }
        /// <summary>
        /// Fixed at 0 in this stub, unlike the engine, which reports the delay inherited from
        /// parent playables.
        /// </summary>
        public double effectiveParentDelay { get { return 0; } }
        /// <summary>
        /// Fixed at 1 in this stub; the engine gives the combined speed of the parent playables.
        /// </summary>
        public float effectiveParentSpeed { get { return 1f; } }
        public float effectiveSpeed { get; internal set; }
        public EvaluationType evaluationType { get; internal set; }
        public bool seekOccurred { get; internal set; }
        public bool timeLooped { get; internal set; }
        public bool timeHeld { get; internal set; }
        /// <summary>
        /// Always the default output in this stub, while the engine gives the output the frame is
        /// evaluated for.
        /// </summary>
        public PlayableOutput output { get { return default(PlayableOutput); } }
    }

    /// <summary>
    /// Always false in this stub, unlike the engine, where an output created on a live graph is
    /// valid.
    /// </summary>
    public struct PlayableOutput { public bool IsOutputValid() { return false; } }

    public interface IPlayable { PlayableHandle GetHandle(); }

    public interface IPlayableBehaviour
    {
        void OnGraphStart(Playable playable);
        void OnGraphStop(Playable playable);
        void OnPlayableCreate(Playable playable);
        void OnPlayableDestroy(Playable playable);
        void OnBehaviourPlay(Playable playable, FrameData info);
        void OnBehaviourPause(Playable playable, FrameData info);
        void PrepareFrame(Playable playable, FrameData info);
        void ProcessFrame(Playable playable, FrameData info, object playerData);
    }

    public interface IPlayableAsset
    {
        Playable CreatePlayable(PlayableGraph graph, GameObject owner);
        double duration { get; }
        IEnumerable<PlayableBinding> outputs { get; }
    }

    public struct PlayableBinding
    {
        public string streamName { get; set; }
        public Object sourceObject { get; set; }
        /// <summary>
        /// Nothing in this stub sets it, so it is always null; the engine fills it when the binding
        /// is created for a track.
        /// </summary>
        public Type outputTargetType { get; }
        public static readonly PlayableBinding[] None = new PlayableBinding[0];
        public const double DefaultDuration = double.PositiveInfinity;
    }

    public struct PropertyName : IEquatable<PropertyName>
    {
        internal readonly int id;
        public PropertyName(string name) { id = name == null ? 0 : name.GetHashCode(); }
        public PropertyName(int id) { this.id = id; }
        public static bool IsNullOrEmpty(PropertyName prop) { return prop.id == 0; }
        public bool Equals(PropertyName other) { return id == other.id; }
        public override bool Equals(object other) { return other is PropertyName p && Equals(p); }
        public override int GetHashCode() { return id; }
        public static bool operator ==(PropertyName a, PropertyName b) { return a.id == b.id; }
        public static bool operator !=(PropertyName a, PropertyName b) { return a.id != b.id; }
        public static implicit operator PropertyName(string name) { return new PropertyName(name); }
        public static implicit operator PropertyName(int id) { return new PropertyName(id); }
    }

    public interface IExposedPropertyTable
    {
        void SetReferenceValue(PropertyName id, Object value);
        Object GetReferenceValue(PropertyName id, out bool idValid);
        void ClearReferenceValue(PropertyName id);
    }

    [Serializable]
    public struct ExposedReference<T> where T : Object
    {
        public PropertyName exposedName;
        public Object defaultValue;

        public T Resolve(IExposedPropertyTable resolver)
        {
            if (resolver != null)
            {
                var v = resolver.GetReferenceValue(exposedName, out bool valid);
                if (valid) return v as T;
            }
            return defaultValue as T;
        }
    }

    // a node of a graph: the stand-in keeps nodes in managed lists
    internal sealed class PlayableNode
    {
        public PlayableGraph graph;
        public readonly List<PlayableNode> inputs = new List<PlayableNode>();
        public readonly List<float> weights = new List<float>();
        public object behaviour;
        public double time, duration = double.PositiveInfinity;
        public double speed = 1;
        public PlayState state = PlayState.Playing;
        public bool valid = true;
        public Timeline.TrackAsset track;   // a timeline track's mixer: its inputs are the track's clips, in order
        public bool playing;                // a clip's playable inside its clip's time
    }

    public struct PlayableHandle : IEquatable<PlayableHandle>
    {
        internal PlayableNode m_Node;
        internal PlayableHandle(PlayableNode node) { m_Node = node; }
        public static PlayableHandle Null { get { return default(PlayableHandle); } }
        public bool IsValid() { return m_Node != null && m_Node.valid; }
        public bool Equals(PlayableHandle other) { return m_Node == other.m_Node; }
        public override bool Equals(object p) { return p is PlayableHandle h && Equals(h); }
        public override int GetHashCode() { return m_Node == null ? 0 : m_Node.GetHashCode(); }
        public static bool operator ==(PlayableHandle x, PlayableHandle y) { return x.m_Node == y.m_Node; }
        public static bool operator !=(PlayableHandle x, PlayableHandle y) { return x.m_Node != y.m_Node; }
    }

    public struct Playable : IPlayable, IEquatable<Playable>
    {
        internal readonly PlayableHandle m_Handle;
        internal Playable(PlayableHandle handle) { m_Handle = handle; }
        public static Playable Null { get { return default(Playable); } }
        public PlayableHandle GetHandle() { return m_Handle; }
        public Type GetPlayableType() { return m_Handle.m_Node?.behaviour?.GetType(); }
        public bool Equals(Playable other) { return m_Handle == other.m_Handle; }

        public static Playable Create(PlayableGraph graph, int inputCount = 0)
        {
            return new Playable(graph.CreateNode(null, inputCount));
        }
    }

    public struct ScriptPlayable<T> : IPlayable, IEquatable<ScriptPlayable<T>> where T : class, IPlayableBehaviour, new()
    {
        readonly PlayableHandle m_Handle;
        ScriptPlayable(PlayableHandle handle) { m_Handle = handle; }
        public static ScriptPlayable<T> Null { get { return default(ScriptPlayable<T>); } }

        public static ScriptPlayable<T> Create(PlayableGraph graph, int inputCount = 0) { return Create(graph, new T(), inputCount); }

        public static ScriptPlayable<T> Create(PlayableGraph graph, T template, int inputCount = 0)
        {
            // the template is cloned so that each playable has its own values
            T behaviour = template is ICloneable c ? (T)c.Clone() : template ?? new T();
            var p = new ScriptPlayable<T>(graph.CreateNode(behaviour, inputCount));
            behaviour.OnPlayableCreate(p);
            return p;
        }

        public PlayableHandle GetHandle() { return m_Handle; }
        public T GetBehaviour() { return m_Handle.m_Node?.behaviour as T; }
        public bool Equals(ScriptPlayable<T> other) { return m_Handle == other.m_Handle; }

        public static implicit operator Playable(ScriptPlayable<T> playable) { return new Playable(playable.m_Handle); }

        public static explicit operator ScriptPlayable<T>(Playable playable)
        {
            var h = playable.GetHandle();
            if (h.IsValid() && !(h.m_Node.behaviour is T)) throw new InvalidCastException("Can't set handle: the playable is not a ScriptPlayable<" + typeof(T).Name + ">");
            return new ScriptPlayable<T>(h);
        }
    }

    public static class PlayableExtensions
    {
        static PlayableNode N<U>(U p) where U : struct, IPlayable
        {
            var n = p.GetHandle().m_Node;
            if (n == null || !n.valid) throw new InvalidOperationException("This playable is not valid.");
            return n;
        }

        public static bool IsValid<U>(this U playable) where U : struct, IPlayable { return playable.GetHandle().IsValid(); }
        public static void Destroy<U>(this U playable) where U : struct, IPlayable { var n = playable.GetHandle().m_Node; if (n != null) { (n.behaviour as IPlayableBehaviour)?.OnPlayableDestroy(new Playable(playable.GetHandle())); n.valid = false; } }
        public static PlayableGraph GetGraph<U>(this U playable) where U : struct, IPlayable { return N(playable).graph; }
        public static int GetInputCount<U>(this U playable) where U : struct, IPlayable { return N(playable).inputs.Count; }
        public static void SetInputCount<U>(this U playable, int value) where U : struct, IPlayable
        {
            var n = N(playable);
            while (n.inputs.Count < value) { n.inputs.Add(null); n.weights.Add(0f); }
            while (n.inputs.Count > value) { n.inputs.RemoveAt(n.inputs.Count - 1); n.weights.RemoveAt(n.weights.Count - 1); }
        }
        public static Playable GetInput<U>(this U playable, int inputPort) where U : struct, IPlayable { var n = N(playable); return new Playable(new PlayableHandle(n.inputs[inputPort])); }
        public static float GetInputWeight<U>(this U playable, int inputIndex) where U : struct, IPlayable { return N(playable).weights[inputIndex]; }
        public static void SetInputWeight<U>(this U playable, int inputIndex, float weight) where U : struct, IPlayable { N(playable).weights[inputIndex] = weight; }
        public static void SetInputWeight<U, V>(this U playable, V input, float weight) where U : struct, IPlayable where V : struct, IPlayable
        {
            var n = N(playable); int i = n.inputs.IndexOf(input.GetHandle().m_Node); if (i >= 0) n.weights[i] = weight;
        }
        public static void ConnectInput<U, V>(this U playable, int inputIndex, V sourcePlayable, int sourceOutputIndex) where U : struct, IPlayable where V : struct, IPlayable { ConnectInput(playable, inputIndex, sourcePlayable, sourceOutputIndex, 0f); }
        public static void ConnectInput<U, V>(this U playable, int inputIndex, V sourcePlayable, int sourceOutputIndex, float weight) where U : struct, IPlayable where V : struct, IPlayable
        {
            var n = N(playable);
            if (inputIndex >= n.inputs.Count) SetInputCount(playable, inputIndex + 1);
            n.inputs[inputIndex] = sourcePlayable.GetHandle().m_Node;
            n.weights[inputIndex] = weight;
        }
        public static int AddInput<U, V>(this U playable, V sourcePlayable, int sourceOutputIndex, float weight = 0f) where U : struct, IPlayable where V : struct, IPlayable
        {
            var n = N(playable);
            n.inputs.Add(sourcePlayable.GetHandle().m_Node); n.weights.Add(weight);
            return n.inputs.Count - 1;
        }
        public static void DisconnectInput<U>(this U playable, int inputPort) where U : struct, IPlayable { N(playable).inputs[inputPort] = null; }
        /// <summary>
        /// Fixed at 1 in this stub whatever is connected; the engine counts the playable's outputs.
        /// </summary>
        public static int GetOutputCount<U>(this U playable) where U : struct, IPlayable { return 1; }
        public static double GetTime<U>(this U playable) where U : struct, IPlayable { return N(playable).time; }
        public static void SetTime<U>(this U playable, double value) where U : struct, IPlayable { N(playable).time = value; }
        public static double GetDuration<U>(this U playable) where U : struct, IPlayable { return N(playable).duration; }
        public static void SetDuration<U>(this U playable, double value) where U : struct, IPlayable { N(playable).duration = value; }
        public static double GetSpeed<U>(this U playable) where U : struct, IPlayable { return N(playable).speed; }
        public static void SetSpeed<U>(this U playable, double value) where U : struct, IPlayable { N(playable).speed = value; }
        public static PlayState GetPlayState<U>(this U playable) where U : struct, IPlayable { return N(playable).state; }
        public static void Play<U>(this U playable) where U : struct, IPlayable { N(playable).state = PlayState.Playing; }
        public static void Pause<U>(this U playable) where U : struct, IPlayable { N(playable).state = PlayState.Paused; }
        public static bool IsDone<U>(this U playable) where U : struct, IPlayable { var n = N(playable); return n.time >= n.duration; }
        /// <summary>
        /// Empty body in this stub, so the mode is dropped, whereas the engine stores it on the
        /// playable.
        /// </summary>
        public static void SetTraversalMode<U>(this U playable, PlayableTraversalMode mode) where U : struct, IPlayable { }
    }

    public struct PlayableGraph
    {
        internal GraphData m_Data;

        internal sealed class GraphData
        {
            public string name;
            public readonly List<PlayableNode> nodes = new List<PlayableNode>();
            public IExposedPropertyTable resolver;
            public bool playing, valid = true;
            public DirectorUpdateMode updateMode = DirectorUpdateMode.GameTime;
        }

        public static PlayableGraph Create() { return Create(null); }
        public static PlayableGraph Create(string name) { return new PlayableGraph { m_Data = new GraphData { name = name } }; }

        internal PlayableHandle CreateNode(object behaviour, int inputCount)
        {
            var n = new PlayableNode { graph = this, behaviour = behaviour };
            for (int i = 0; i < inputCount; i++) { n.inputs.Add(null); n.weights.Add(0f); }
            m_Data?.nodes.Add(n);
            return new PlayableHandle(n);
        }

        public bool IsValid() { return m_Data != null && m_Data.valid; }
        public bool IsPlaying() { return m_Data != null && m_Data.playing; }
        /// <summary>
        /// Always false in this stub; the engine derives it from the playables the graph plays.
        /// </summary>
        public bool IsDone() { return false; }
        /// <summary>
        /// Only sets a flag in this stub: nothing evaluates the graph each frame and OnGraphStart
        /// is not called, unlike the engine. A graph here runs only through Evaluate or a
        /// PlayableDirector's frame hook.
        /// </summary>
        public void Play() { if (m_Data != null) m_Data.playing = true; }
        public void Stop() { if (m_Data != null) m_Data.playing = false; }
        public void Evaluate() { Evaluate(0f); }

        // runs each behaviour's PrepareFrame and ProcessFrame once, inputs before the nodes that mix them
        public void Evaluate(float deltaTime)
        {
            if (m_Data == null) return;
            foreach (var n in m_Data.nodes.ToArray())
            {
                if (!n.valid) continue;
                n.time += deltaTime * n.speed;
                var info = new FrameData { deltaTime = deltaTime, weight = 1f, effectiveSpeed = (float)n.speed, evaluationType = FrameData.EvaluationType.Evaluate };
                if (n.behaviour is IPlayableBehaviour b)
                {
                    var p = new Playable(new PlayableHandle(n));
                    b.PrepareFrame(p, info);
                    // playerData is always null on this path in this stub; the engine passes the
                    // object bound to the playable's output.
                    b.ProcessFrame(p, info, null);
                }
            }
        }

        // a timeline at the director's time: each clip's weight (ramped over its ease-in and ease-out) and local time,
        // the clips' behaviours while inside their time, then each track's mixer, all with the track's bound object
        internal void EvaluateTimeline(double time, float deltaTime, bool atEnd, PlayableDirector director)
        {
            if (m_Data == null) return;
            foreach (var n in m_Data.nodes.ToArray())
            {
                if (!n.valid || n.track == null) continue;
                object bound = director.GetGenericBinding(n.track);
                var clips = n.track.Clips;
                for (int i = 0; i < n.inputs.Count && i < clips.Count; i++)
                {
                    var c = clips[i];
                    bool inside = time >= c.start && (time < c.end || atEnd && time <= c.end);
                    float w = 0f;
                    if (inside)
                    {
                        w = 1f;
                        if (c.easeInDuration > 0 && time - c.start < c.easeInDuration) w = (float)((time - c.start) / c.easeInDuration);
                        if (c.easeOutDuration > 0 && c.end - time < c.easeOutDuration) w = Math.Min(w, (float)((c.end - time) / c.easeOutDuration));
                    }
                    n.weights[i] = w;
                    var input = n.inputs[i];
                    if (input == null || !input.valid) continue;
                    var p = new Playable(new PlayableHandle(input));
                    var b = input.behaviour as IPlayableBehaviour;
                    var info = new FrameData { deltaTime = deltaTime, weight = w, effectiveSpeed = 1f, evaluationType = FrameData.EvaluationType.Playback };
                    if (inside) input.time = (time - c.start) * c.timeScale + c.clipIn;
                    if (inside != input.playing)
                    {
                        input.playing = inside;
                        if (inside) b?.OnBehaviourPlay(p, info); else b?.OnBehaviourPause(p, info);
                    }
                    if (!inside) continue;
                    b?.PrepareFrame(p, info);
                    b?.ProcessFrame(p, info, bound);
                }
                n.time = time;
                if (n.behaviour is IPlayableBehaviour mixer)
                {
                    var p = new Playable(new PlayableHandle(n));
                    var info = new FrameData { deltaTime = deltaTime, weight = 1f, effectiveSpeed = 1f, evaluationType = FrameData.EvaluationType.Playback };
                    mixer.PrepareFrame(p, info);
                    mixer.ProcessFrame(p, info, bound);
                }
            }
        }

        // as the engine's: each playable of the graph is destroyed with it (its behaviour's OnPlayableDestroy)
        public void Destroy() { if (m_Data != null) { foreach (var n in m_Data.nodes.ToArray()) new Playable(new PlayableHandle(n)).Destroy(); m_Data.valid = false; m_Data.nodes.Clear(); } }
        public int GetPlayableCount() { return m_Data == null ? 0 : m_Data.nodes.Count; }
        /// <summary>
        /// At most one root is reported in this stub, and GetRootPlayable ignores its index and
        /// returns the last node created; the engine returns each playable that feeds no other.
        /// </summary>
        public int GetRootPlayableCount() { return GetPlayableCount() > 0 ? 1 : 0; }
        public Playable GetRootPlayable(int index) { return m_Data == null || m_Data.nodes.Count == 0 ? Playable.Null : new Playable(new PlayableHandle(m_Data.nodes[m_Data.nodes.Count - 1])); }
        /// <summary>
        /// Always 0 in this stub, as graphs here have no outputs; the engine counts the outputs
        /// created on the graph.
        /// </summary>
        public int GetOutputCount() { return 0; }
        public string GetEditorName() { return m_Data?.name; }
        public IExposedPropertyTable GetResolver() { return m_Data?.resolver; }
        public DirectorUpdateMode GetTimeUpdateMode() { return m_Data == null ? DirectorUpdateMode.GameTime : m_Data.updateMode; }
        public void SetTimeUpdateMode(DirectorUpdateMode value) { if (m_Data != null) m_Data.updateMode = value; }
        internal void SetResolver(IExposedPropertyTable resolver) { if (m_Data != null) m_Data.resolver = resolver; }
    }

    [Serializable]
    public class PlayableBehaviour : IPlayableBehaviour, ICloneable
    {
        public virtual void OnGraphStart(Playable playable) { }
        public virtual void OnGraphStop(Playable playable) { }
        public virtual void OnPlayableCreate(Playable playable) { }
        public virtual void OnPlayableDestroy(Playable playable) { }
        public virtual void OnBehaviourDelay(Playable playable, FrameData info) { }
        public virtual void OnBehaviourPlay(Playable playable, FrameData info) { }
        public virtual void OnBehaviourPause(Playable playable, FrameData info) { }
        public virtual void PrepareData(Playable playable, FrameData info) { }
        public virtual void PrepareFrame(Playable playable, FrameData info) { }
        public virtual void ProcessFrame(Playable playable, FrameData info, object playerData) { }
        public virtual object Clone() { return MemberwiseClone(); }
    }

    [Serializable]
    public abstract class PlayableAsset : ScriptableObject, IPlayableAsset
    {
        public abstract Playable CreatePlayable(PlayableGraph graph, GameObject owner);
        public virtual double duration { get { return PlayableBinding.DefaultDuration; } }
        public virtual IEnumerable<PlayableBinding> outputs { get { return PlayableBinding.None; } }
    }

    public class PlayableDirector : Behaviour, IExposedPropertyTable
    {
        readonly Dictionary<PropertyName, Object> m_References = new Dictionary<PropertyName, Object>();
        readonly Dictionary<Object, Object> m_Bindings = new Dictionary<Object, Object>();
        [NonSerialized] PlayState m_State = PlayState.Paused;
        [NonSerialized] double m_Time, m_PlayStart;
        [NonSerialized] PlayableGraph m_Graph;
        [NonSerialized] bool m_Hooked;

        public event Action<PlayableDirector> played;
        public event Action<PlayableDirector> paused;
        public event Action<PlayableDirector> stopped;

        // a scene's director names the timeline it plays and the object each of its tracks is bound to (the track by its
        // name; a track bound to a component type is bound to that component of the object)
        [Serializable]
        internal class SceneBinding
        {
            public string key;
            public GameObject value;
        }

        [SerializeField] PlayableAsset m_PlayableAsset;
        [SerializeField] List<SceneBinding> m_SceneBindings = new List<SceneBinding>();

        public PlayableAsset playableAsset { get { return m_PlayableAsset; } set { m_PlayableAsset = value; } }
        public DirectorWrapMode extrapolationMode { get; set; } = DirectorWrapMode.Hold;
        public DirectorUpdateMode timeUpdateMode { get; set; } = DirectorUpdateMode.GameTime;
        public bool playOnAwake { get; set; } = true;
        public double initialTime { get; set; }
        public PlayableGraph playableGraph { get { return m_Graph; } }
        public double duration { get { return playableAsset != null && !double.IsInfinity(playableAsset.duration) ? playableAsset.duration : 0; } }

        double Now { get { return timeUpdateMode == DirectorUpdateMode.UnscaledGameTime ? Time.unscaledTimeAsDouble : Time.timeAsDouble; } }

        public PlayState state { get { Advance(); return m_State; } }

        public double time
        {
            get { Advance(); return m_Time; }
            set { m_Time = value; m_PlayStart = Now - value; }
        }

        void Advance()
        {
            if (m_State != PlayState.Playing || timeUpdateMode == DirectorUpdateMode.Manual) return;
            double t = Now - m_PlayStart, d = duration;
            if (t < d || d <= 0 && extrapolationMode != DirectorWrapMode.None) { m_Time = t; return; }
            switch (extrapolationMode)
            {
                case DirectorWrapMode.Loop: m_Time = d > 0 ? t % d : 0; break;
                case DirectorWrapMode.Hold: m_Time = d; break;
                default: m_Time = 0; m_State = PlayState.Paused; stopped?.Invoke(this); break;
            }
        }

        void EnsureGraph()
        {
            if (m_Graph.IsValid()) return;
            m_Graph = PlayableGraph.Create(name);
            m_Graph.SetResolver(this);
            playableAsset?.CreatePlayable(m_Graph, gameObject);
        }

        public void Play()
        {
            EnsureGraph();
            m_PlayStart = Now - m_Time;
            m_State = PlayState.Playing;
            m_Graph.Play();
            if (!m_Hooked) { m_Hooked = true; EngineLoop.AddFrameHook(FrameHook); }
            played?.Invoke(this);
        }

        public void Play(PlayableAsset asset) { playableAsset = asset; RebuildGraph(); Play(); }
        public void Play(PlayableAsset asset, DirectorWrapMode mode) { extrapolationMode = mode; Play(asset); }

        // while playing, the graph is run every frame and the end of a non-wrapping timeline is noticed
        bool FrameHook()
        {
            if (m_destroyed) return false;
            if (m_State != PlayState.Playing) { m_Hooked = false; return false; }
            Advance();
            if (m_State != PlayState.Playing) { m_Hooked = false; return false; }
            if (enabled && gameObject.activeInHierarchy) EvaluateGraph(Time.deltaTime);
            return true;
        }

        public void Pause()
        {
            if (m_State != PlayState.Playing) return;
            Advance();
            m_State = PlayState.Paused;
            paused?.Invoke(this);
        }

        public void Resume() { if (m_State == PlayState.Paused) { m_PlayStart = Now - m_Time; m_State = PlayState.Playing; if (!m_Hooked) { m_Hooked = true; EngineLoop.AddFrameHook(FrameHook); } } }

        public void Stop()
        {
            m_State = PlayState.Paused;
            m_Time = initialTime;
            if (m_Graph.IsValid()) m_Graph.Destroy();
            m_Graph = default(PlayableGraph);
            stopped?.Invoke(this);
        }

        public void Evaluate() { EnsureGraph(); EvaluateGraph(0f); }

        void EvaluateGraph(float deltaTime)
        {
            if (playableAsset is Timeline.TimelineAsset) m_Graph.EvaluateTimeline(m_Time, deltaTime, duration > 0 && m_Time >= duration, this);
            else m_Graph.Evaluate(deltaTime);
        }
        /// <summary>
        /// Evaluates at once in this stub, whereas the engine defers the evaluation to later in the
        /// frame.
        /// </summary>
        public void DeferredEvaluate() { Evaluate(); }
        public void RebuildGraph() { if (m_Graph.IsValid()) m_Graph.Destroy(); m_Graph = default(PlayableGraph); EnsureGraph(); }

        public void SetGenericBinding(Object key, Object value) { if (key != null) m_Bindings[key] = value; }
        public Object GetGenericBinding(Object key)
        {
            if (key == null) return null;
            if (m_Bindings.TryGetValue(key, out var v)) return v;
            var bound = m_SceneBindings.Find(b => b.key == key.name)?.value;
            var type = (Attribute.GetCustomAttribute(key.GetType(), typeof(Timeline.TrackBindingTypeAttribute)) as Timeline.TrackBindingTypeAttribute)?.type;
            return bound == null || type == null || !typeof(Component).IsAssignableFrom(type) ? bound : bound.GetComponent(type);
        }
        public void ClearGenericBinding(Object key) { if (key != null) m_Bindings.Remove(key); }
        public void SetReferenceValue(PropertyName id, Object value) { m_References[id] = value; }
        public Object GetReferenceValue(PropertyName id, out bool idValid) { idValid = m_References.TryGetValue(id, out var v); return v; }
        public void ClearReferenceValue(PropertyName id) { m_References.Remove(id); }
    }
}
