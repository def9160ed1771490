// Part of the plain engine stand-in: Animator and its clips, controllers and avatars as plain state (parameters are kept,
// those the controller declares from the start; the current state is the last one played, from the controller's default
// state on; no pose is computed). A controller's states that do more than keep a name are listed in its asset
// ("m_States": name, the trigger that takes the base layer to it from any state, its clip by name with a length in
// seconds and no curves, and the state it goes on to once its clip, or the clip overriding it, has played; with none it
// stays); as a layer's state is read, a set trigger moves it there (used up) and a played state moves it on.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;

namespace UnityEngine
{
    public enum AnimatorControllerParameterType { Float = 1, Int = 3, Bool = 4, Trigger = 9 }
    public enum AnimatorUpdateMode { Normal = 0, AnimatePhysics = 1, UnscaledTime = 2 }
    public enum AnimatorCullingMode { AlwaysAnimate = 0, CullUpdateTransforms = 1, CullCompletely = 2 }
    public enum AnimatorRecorderMode { Offline = 0, Playback = 1, Record = 2 }
    public enum AvatarIKGoal { LeftFoot = 0, RightFoot = 1, LeftHand = 2, RightHand = 3 }
    public enum AvatarIKHint { LeftKnee = 0, RightKnee = 1, LeftElbow = 2, RightElbow = 3 }
    public enum WrapMode { Once = 1, Loop = 2, PingPong = 4, Default = 0, ClampForever = 8, Clamp = 1 }

    public enum HumanBodyBones
    {
        Hips = 0, LeftUpperLeg = 1, RightUpperLeg = 2, LeftLowerLeg = 3, RightLowerLeg = 4, LeftFoot = 5, RightFoot = 6, Spine = 7,
        Chest = 8, UpperChest = 54, Neck = 9, Head = 10, LeftShoulder = 11, RightShoulder = 12, LeftUpperArm = 13, RightUpperArm = 14,
        LeftLowerArm = 15, RightLowerArm = 16, LeftHand = 17, RightHand = 18, LeftToes = 19, RightToes = 20, LeftEye = 21, RightEye = 22,
        Jaw = 23, LeftThumbProximal = 24, LeftThumbIntermediate = 25, LeftThumbDistal = 26, LeftIndexProximal = 27,
        LeftIndexIntermediate = 28, LeftIndexDistal = 29, LeftMiddleProximal = 30, LeftMiddleIntermediate = 31, LeftMiddleDistal = 32,
        LeftRingProximal = 33, LeftRingIntermediate = 34, LeftRingDistal = 35, LeftLittleProximal = 36, LeftLittleIntermediate = 37,
        LeftLittleDistal = 38, RightThumbProximal = 39, RightThumbIntermediate = 40, RightThumbDistal = 41, RightIndexProximal = 42,
        RightIndexIntermediate = 43, RightIndexDistal = 44, RightMiddleProximal = 45, RightMiddleIntermediate = 46,
        RightMiddleDistal = 47, RightRingProximal = 48, RightRingIntermediate = 49, RightRingDistal = 50, RightLittleProximal = 51,
        RightLittleIntermediate = 52, RightLittleDistal = 53, LastBone = 55
    }

    [Serializable]
    public class AnimatorControllerParameter
    {
        [SerializeField] internal string m_Name = "";
        [SerializeField] internal AnimatorControllerParameterType m_Type;
        public string name { get { return m_Name; } set { m_Name = value; } }
        public int nameHash { get { return Animator.StringToHash(name); } }
        public AnimatorControllerParameterType type { get { return m_Type; } set { m_Type = value; } }
        public float defaultFloat { get; set; }
        public int defaultInt { get; set; }
        public bool defaultBool { get; set; }
    }

    public struct AnimatorStateInfo
    {
        internal int m_Name, m_Path, m_Tag;
        internal float m_Time, m_Length, m_Speed;
        internal bool m_Loop;

        public int fullPathHash { get { return m_Path; } }
        public int nameHash { get { return m_Path; } }
        public int shortNameHash { get { return m_Name; } }
        public int tagHash { get { return m_Tag; } }
        public float normalizedTime { get { return m_Time; } }
        public float length { get { return m_Length; } }
        public float speed { get { return m_Speed; } }
        /// <summary>
        /// Fixed at 1, whereas Unity gives the value of the state's speed-multiplier parameter.
        /// </summary>
        public float speedMultiplier { get { return 1f; } }
        public bool loop { get { return m_Loop; } }
        public bool IsName(string name) { int h = Animator.StringToHash(name); return h == m_Name || h == m_Path; }
        public bool IsTag(string tag) { return Animator.StringToHash(tag) == m_Tag; }
    }

    public struct AnimatorClipInfo
    {
        internal AnimationClip m_Clip;
        internal float m_Weight;
        public AnimationClip clip { get { return m_Clip; } }
        public float weight { get { return m_Weight; } }
    }

    public struct AnimatorTransitionInfo
    {
        public int fullPathHash { get { return 0; } }
        public int nameHash { get { return 0; } }
        public float normalizedTime { get { return 0f; } }
        public bool anyState { get { return false; } }
    }

    public class Motion : Object
    {
        public bool isLooping { get; set; }
        public bool legacy { get; set; }
        public float averageDuration { get; set; }
    }

    public sealed class AnimationClip : Motion
    {
        readonly List<AnimationEvent> m_Events = new List<AnimationEvent>();

        public AnimationClip() { }

        public float length { get; set; } = 1f;
        public float frameRate { get; set; } = 60f;
        public WrapMode wrapMode { get; set; }
        public bool empty { get { return false; } }
        public bool humanMotion { get; set; }
        public Bounds localBounds { get; set; }
        public AnimationEvent[] events { get { return m_Events.ToArray(); } set { m_Events.Clear(); if (value != null) m_Events.AddRange(value); } }
        public void AddEvent(AnimationEvent evt) { m_Events.Add(evt); }
        public void SetCurve(string relativePath, Type type, string propertyName, AnimationCurve curve) { }
        public void ClearCurves() { }
        public void EnsureQuaternionContinuity() { }
        /// <summary>
        /// Poses nothing, whereas Unity writes the clip's values at that time onto the object.
        /// </summary>
        public void SampleAnimation(GameObject go, float time) { }
    }

    public sealed class AnimationEvent
    {
        public string functionName { get; set; } = "";
        public string stringParameter { get; set; } = "";
        public float floatParameter { get; set; }
        public int intParameter { get; set; }
        public Object objectReferenceParameter { get; set; }
        public float time { get; set; }
        public AnimationState animationState { get { return null; } }
        public AnimatorStateInfo animatorStateInfo { get { return default(AnimatorStateInfo); } }
        public AnimatorClipInfo animatorClipInfo { get { return default(AnimatorClipInfo); } }
    }

    [Serializable]
    internal class ControllerState
    {
        [SerializeField] internal string m_Name, m_Trigger, m_Clip, m_Next;
        [SerializeField] internal float m_Length = 1f;
    }

    public class RuntimeAnimatorController : Object, ISerializationCallbackReceiver
    {
        internal AnimationClip[] m_Clips = new AnimationClip[0];
        // the state an animator given this controller starts in (the controller's default state), if any
        [SerializeField] internal string m_DefaultState;
        // the parameters the controller declares, which an animator given it has from the start
        [SerializeField] internal AnimatorControllerParameter[] m_Parameters = new AnimatorControllerParameter[0];
        [SerializeField] internal ControllerState[] m_States = new ControllerState[0];
        protected RuntimeAnimatorController() { }
        void ISerializationCallbackReceiver.OnBeforeSerialize() { }
        // the states' clips are the controller's
        void ISerializationCallbackReceiver.OnAfterDeserialize() { m_Clips = Array.ConvertAll(m_States, s => new AnimationClip { name = s.m_Clip, length = s.m_Length, isLooping = string.IsNullOrEmpty(s.m_Next) }); }
        public AnimationClip[] animationClips { get { return (AnimationClip[])m_Clips.Clone(); } }
    }

    public class AnimationClipPair
    {
        public AnimationClip originalClip;
        public AnimationClip overrideClip;
    }

    public class AnimatorOverrideController : RuntimeAnimatorController
    {
        RuntimeAnimatorController m_Controller;
        Dictionary<AnimationClip, AnimationClip> m_Overrides = new Dictionary<AnimationClip, AnimationClip>();

        public AnimatorOverrideController() { }
        public AnimatorOverrideController(RuntimeAnimatorController controller) { runtimeAnimatorController = controller; }

        public RuntimeAnimatorController runtimeAnimatorController
        {
            get { return m_Controller; }
            set { m_Controller = value; m_Overrides.Clear(); m_Clips = value != null ? value.animationClips : new AnimationClip[0]; m_Parameters = value != null ? value.m_Parameters : new AnimatorControllerParameter[0]; }
        }

        public int overridesCount { get { return m_Clips.Length; } }

        // a copy overrides its clips apart from the original
        internal override Object CloneAsset() { var c = (AnimatorOverrideController)base.CloneAsset(); c.m_Overrides = new Dictionary<AnimationClip, AnimationClip>(m_Overrides); return c; }

        public AnimationClip this[string name]
        {
            get { foreach (var c in m_Clips) if (c != null && c.name == name) return this[c]; return null; }
            set { foreach (var c in m_Clips) if (c != null && c.name == name) this[c] = value; }
        }

        public AnimationClip this[AnimationClip clip]
        {
            get { return clip != null && m_Overrides.TryGetValue(clip, out var o) ? o : null; }
            set { if (clip == null) return; if (value == null) m_Overrides.Remove(clip); else m_Overrides[clip] = value; }
        }

        public void GetOverrides(List<KeyValuePair<AnimationClip, AnimationClip>> overrides)
        {
            overrides.Clear();
            foreach (var c in m_Clips) overrides.Add(new KeyValuePair<AnimationClip, AnimationClip>(c, this[c]));
        }

        public void ApplyOverrides(IList<KeyValuePair<AnimationClip, AnimationClip>> overrides)
        {
            foreach (var kv in overrides) this[kv.Key] = kv.Value;
        }

        [Obsolete("AnimatorOverrideController.clips property is deprecated. Use AnimatorOverrideController.GetOverrides and AnimatorOverrideController.ApplyOverrides instead.")]
        public AnimationClipPair[] clips
        {
            get { var l = new List<AnimationClipPair>(); foreach (var c in m_Clips) l.Add(new AnimationClipPair { originalClip = c, overrideClip = this[c] }); return l.ToArray(); }
            set { foreach (var p in value) this[p.originalClip] = p.overrideClip; }
        }
    }

    [Serializable]
    public struct HumanBone
    {
        public string boneName { get; set; }
        public string humanName { get; set; }
        public HumanLimit limit;
    }

    [Serializable]
    public struct HumanLimit
    {
        public bool useDefaultValues { get; set; }
        public Vector3 min { get; set; }
        public Vector3 max { get; set; }
        public Vector3 center { get; set; }
        public float axisLength { get; set; }
    }

    [Serializable]
    public struct SkeletonBone
    {
        public string name;
        public Vector3 position;
        public Quaternion rotation;
        public Vector3 scale;
    }

    [Serializable]
    public struct HumanDescription
    {
        public HumanBone[] human;
        public SkeletonBone[] skeleton;
        public float upperArmTwist, lowerArmTwist, upperLegTwist, lowerLegTwist, armStretch, legStretch, feetSpacing;
        public bool hasTranslationDoF;
    }

    public class Avatar : Object
    {
        internal HumanDescription m_Description;
        internal bool m_Human;
        protected Avatar() { }
        public bool isValid { get { return true; } }
        public bool isHuman { get { return m_Human; } }
        public HumanDescription humanDescription { get { return m_Description; } }
    }

    public class AvatarBuilder
    {
        public static Avatar BuildHumanAvatar(GameObject go, HumanDescription humanDescription)
        {
            var a = (Avatar)Activator.CreateInstance(typeof(Avatar), true);
            a.m_Description = humanDescription;
            a.m_Human = true;
            a.name = go != null ? go.name : "";
            return a;
        }

        public static Avatar BuildGenericAvatar(GameObject go, string rootMotionTransformName)
        {
            var a = (Avatar)Activator.CreateInstance(typeof(Avatar), true);
            a.name = go != null ? go.name : "";
            return a;
        }
    }

    public class Animator : Behaviour
    {
        readonly Dictionary<int, AnimatorControllerParameter> m_Params = new Dictionary<int, AnimatorControllerParameter>();
        readonly Dictionary<int, object> m_Values = new Dictionary<int, object>();
        readonly Dictionary<int, string> m_StateNames = new Dictionary<int, string>();
        readonly Dictionary<int, float> m_LayerWeights = new Dictionary<int, float>();
        readonly Dictionary<int, double> m_StateStart = new Dictionary<int, double>();
        readonly Dictionary<AvatarIKGoal, Vector3> m_IKPos = new Dictionary<AvatarIKGoal, Vector3>();
        RuntimeAnimatorController m_Controller;

        public RuntimeAnimatorController runtimeAnimatorController
        {
            get { return m_Controller; }
            set
            {
                m_Controller = value;
                // Parameters are only added, so those of an earlier controller or those set by
                // name stay, while Unity's list is the current controller's alone; an existing
                // hash keeps its old type and defaults.
                if (value != null) foreach (var p in value.m_Parameters) if (!m_Params.ContainsKey(p.nameHash)) m_Params[p.nameHash] = p;
                // The default state is played only if layer 0 has none yet, so a second controller
                // goes on in the first one's state name, not in its own default state as in Unity.
                if (!string.IsNullOrEmpty(value?.m_DefaultState) && !m_StateNames.ContainsKey(0)) Play(value.m_DefaultState, 0, 0f);
            }
        }
        public Avatar avatar { get; set; }
        public bool applyRootMotion { get; set; }
        public AnimatorUpdateMode updateMode { get; set; }
        public AnimatorCullingMode cullingMode { get; set; }
        public float speed { get; set; } = 1f;
        public bool fireEvents { get; set; } = true;
        public bool keepAnimatorControllerStateOnDisable { get; set; }
        public bool logWarnings { get; set; } = true;
        public bool stabilizeFeet { get; set; }
        public bool layersAffectMassCenter { get; set; }
        public bool isHuman { get { return avatar != null && avatar.isHuman; } }
        public bool isInitialized { get { return m_Controller != null; } }
        public bool hasBoundPlayables { get { return false; } }
        public bool hasRootMotion { get { return false; } }
        public bool isOptimizable { get { return false; } }
        public int layerCount { get { return 1; } }
        public float humanScale { get { return 1f; } }
        public Vector3 deltaPosition { get { return Vector3.zero; } }
        public Quaternion deltaRotation { get { return Quaternion.identity; } }
        public Vector3 velocity { get { return Vector3.zero; } }
        public Vector3 rootPosition { get { return transform.position; } set { transform.position = value; } }
        public Quaternion rootRotation { get { return transform.rotation; } set { transform.rotation = value; } }
        public Vector3 bodyPosition { get; set; }
        public Quaternion bodyRotation { get; set; } = Quaternion.identity;
        public float feetPivotActive { get; set; }
        public float playbackTime { get; set; }
        public AnimatorRecorderMode recorderMode { get { return AnimatorRecorderMode.Offline; } }

        /// <summary>
        /// In the dictionary's enumeration order, which need not match the controller's declaration
        /// order as Unity's list does.
        /// </summary>
        public AnimatorControllerParameter[] parameters { get { return new List<AnimatorControllerParameter>(m_Params.Values).ToArray(); } }
        public int parameterCount { get { return m_Params.Count; } }
        public AnimatorControllerParameter GetParameter(int index) { return parameters[index]; }

        // the engine's name hash: the CRC-32 of the UTF-8 name
        public static int StringToHash(string name)
        {
            uint crc = 0xFFFFFFFF;
            foreach (byte b in Encoding.UTF8.GetBytes(name ?? ""))
            {
                crc ^= b;
                for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? 0xEDB88320u ^ (crc >> 1) : crc >> 1;
            }
            return (int)(crc ^ 0xFFFFFFFF);
        }

        void Set(int id, string name, AnimatorControllerParameterType type, object value)
        {
            // An unknown id or name creates a parameter, where Unity ignores it with a warning;
            // the id overloads pass no name, so such a parameter is named empty. An existing
            // parameter keeps its type, so SetFloat on an Int stores a float that GetInteger then
            // reads as 0.
            if (!m_Params.TryGetValue(id, out var p)) { p = new AnimatorControllerParameter { name = name ?? "", type = type }; m_Params[id] = p; }
            m_Values[id] = value;
        }

        T Get<T>(int id) { return m_Values.TryGetValue(id, out var v) && v is T t ? t : default(T); }

        public void SetFloat(string name, float value) { Set(StringToHash(name), name, AnimatorControllerParameterType.Float, value); }
        /// <summary>
        /// The damping arguments are ignored: the value is set at once, where Unity moves it toward
        /// the target over dampTime.
        /// </summary>
        public void SetFloat(string name, float value, float dampTime, float deltaTime) { SetFloat(name, value); }
        public void SetFloat(int id, float value) { Set(id, null, AnimatorControllerParameterType.Float, value); }
        public void SetFloat(int id, float value, float dampTime, float deltaTime) { SetFloat(id, value); }
        public float GetFloat(string name) { return Get<float>(StringToHash(name)); }
        public float GetFloat(int id) { return Get<float>(id); }
        public void SetInteger(string name, int value) { Set(StringToHash(name), name, AnimatorControllerParameterType.Int, value); }
        public void SetInteger(int id, int value) { Set(id, null, AnimatorControllerParameterType.Int, value); }
        public int GetInteger(string name) { return Get<int>(StringToHash(name)); }
        public int GetInteger(int id) { return Get<int>(id); }
        public void SetBool(string name, bool value) { Set(StringToHash(name), name, AnimatorControllerParameterType.Bool, value); }
        public void SetBool(int id, bool value) { Set(id, null, AnimatorControllerParameterType.Bool, value); }
        public bool GetBool(string name) { return Get<bool>(StringToHash(name)); }
        public bool GetBool(int id) { return Get<bool>(id); }
        public void SetTrigger(string name) { Set(StringToHash(name), name, AnimatorControllerParameterType.Trigger, true); }
        public void SetTrigger(int id) { Set(id, null, AnimatorControllerParameterType.Trigger, true); }
        public void ResetTrigger(string name) { Set(StringToHash(name), name, AnimatorControllerParameterType.Trigger, false); }
        public void ResetTrigger(int id) { Set(id, null, AnimatorControllerParameterType.Trigger, false); }
        public bool IsParameterControlledByCurve(string name) { return false; }

        // ---- states ----

        public void Play(string stateName) { Play(stateName, -1, float.NegativeInfinity); }
        public void Play(string stateName, int layer) { Play(stateName, layer, float.NegativeInfinity); }
        public void Play(string stateName, int layer, float normalizedTime) { PlayState(stateName, StringToHash(stateName), layer, normalizedTime); }
        public void Play(int stateNameHash) { Play(stateNameHash, -1, float.NegativeInfinity); }
        public void Play(int stateNameHash, int layer) { Play(stateNameHash, layer, float.NegativeInfinity); }
        public void Play(int stateNameHash, int layer, float normalizedTime) { PlayState(null, stateNameHash, layer, normalizedTime); }
        /// <summary>
        /// fixedTime is ignored: the state always starts at its beginning, not fixedTime seconds in
        /// as in Unity.
        /// </summary>
        public void PlayInFixedTime(string stateName, int layer = -1, float fixedTime = float.NegativeInfinity) { Play(stateName, layer, 0f); }
        /// <summary>
        /// There is no blend: the state is switched at once and starts at 0, so IsInTransition
        /// stays false.
        /// </summary>
        public void CrossFade(string stateName, float normalizedTransitionDuration) { Play(stateName, -1, 0f); }
        public void CrossFade(string stateName, float normalizedTransitionDuration, int layer) { Play(stateName, layer, 0f); }
        public void CrossFade(string stateName, float normalizedTransitionDuration, int layer, float normalizedTimeOffset) { Play(stateName, layer, normalizedTimeOffset); }
        public void CrossFade(int stateHashName, float normalizedTransitionDuration, int layer = -1, float normalizedTimeOffset = 0f) { Play(stateHashName, layer, normalizedTimeOffset); }
        public void CrossFadeInFixedTime(string stateName, float fixedTransitionDuration, int layer = -1, float fixedTimeOffset = 0f) { Play(stateName, layer, 0f); }
        public void CrossFadeInFixedTime(int stateHashName, float fixedTransitionDuration, int layer = -1, float fixedTimeOffset = 0f) { Play(stateHashName, layer, 0f); }

        void PlayState(string name, int hash, int layer, float normalizedTime)
        {
            if (layer < 0) layer = 0;
            // Played by hash alone, the layer keeps its old name when the hash matches it, else
            // stores "#" plus the hash; such a name matches no controller state, so it finds no
            // clip and counts one second. In "Idle", Play(StringToHash("Idle")) keeps "Idle".
            m_StateNames[layer] = name ?? (m_StateNames.TryGetValue(layer, out var old) && StringToHash(old) == hash ? old : "#" + hash);
            float t = float.IsNegativeInfinity(normalizedTime) ? 0f : normalizedTime;
            // The name is stored first, so StateLength reads the new state's clip. The start is
            // set back so normalized time reads t at once: t 0.5 with a 2-second clip at speed 1
            // puts the start 1 second ago. Speed is floored at 1e-6, so at speed 0 any t above 0
            // sets the start far in the past.
            m_StateStart[layer] = Time.timeAsDouble - t * StateLength(layer) / Math.Max(1e-6f, speed);
        }

        ControllerState State(int layer) { m_StateNames.TryGetValue(layer, out var n); return Array.Find(m_Controller?.m_States ?? new ControllerState[0], s => s.m_Name == n); }

        void Step()
        {
            if (m_Controller == null) return;
            foreach (var s in m_Controller.m_States)
                if (!string.IsNullOrEmpty(s.m_Trigger) && Get<bool>(StringToHash(s.m_Trigger))) { m_Values[StringToHash(s.m_Trigger)] = false; Play(s.m_Name, 0, 0f); }
            // Advances by whole clip lengths, so one read after a long gap may pass several
            // states: a 0.5-second state moving on to a 2-second one, read 1.2 seconds after it
            // started, ends in the second with 0.7 seconds played.
            for (var s = State(0); !string.IsNullOrEmpty(s?.m_Next) && Time.timeAsDouble - m_StateStart[0] >= StateLength(0) / Math.Max(1e-6f, speed); s = State(0))
            {
                m_StateStart[0] += StateLength(0) / Math.Max(1e-6f, speed);
                m_StateNames[0] = s.m_Next;
            }
        }

        AnimationClip StateClip(int layer)
        {
            if (m_Controller == null || !m_StateNames.TryGetValue(layer, out var n)) return null;
            // The clip name is the listed state's m_Clip, or the state's own name when the state
            // is not listed or names no clip.
            n = State(layer)?.m_Clip ?? n;
            foreach (var c in m_Controller.animationClips)
                if (c != null && c.name == n)
                    return m_Controller is AnimatorOverrideController o && o[c] != null ? o[c] : c;
            return null;
        }

        float StateLength(int layer) { var c = StateClip(layer); return c != null ? c.length : 1f; }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            // State moves only when read here, through GetCurrentAnimatorClipInfo or Update,
            // whereas Unity advances it every frame.
            Step();
            m_StateNames.TryGetValue(layerIndex, out var n);
            var info = new AnimatorStateInfo { m_Length = StateLength(layerIndex), m_Speed = speed };
            if (n != null)
            {
                info.m_Name = n.StartsWith("#") ? int.Parse(n.Substring(1)) : StringToHash(n);
                info.m_Path = n.StartsWith("#") ? info.m_Name : StringToHash(GetLayerName(layerIndex) + "." + n);
                double start = m_StateStart.TryGetValue(layerIndex, out var s) ? s : Time.timeAsDouble;
                info.m_Time = (float)((Time.timeAsDouble - start) * speed / info.m_Length);
                var clip = StateClip(layerIndex);
                info.m_Loop = clip != null && clip.isLooping;
            }
            return info;
        }

        public AnimatorStateInfo GetNextAnimatorStateInfo(int layerIndex) { return default(AnimatorStateInfo); }
        public AnimatorTransitionInfo GetAnimatorTransitionInfo(int layerIndex) { return default(AnimatorTransitionInfo); }
        public bool IsInTransition(int layerIndex) { return false; }

        public AnimatorClipInfo[] GetCurrentAnimatorClipInfo(int layerIndex)
        {
            Step();
            var c = StateClip(layerIndex);
            return c == null ? new AnimatorClipInfo[0] : new[] { new AnimatorClipInfo { m_Clip = c, m_Weight = 1f } };
        }

        public void GetCurrentAnimatorClipInfo(int layerIndex, List<AnimatorClipInfo> clips) { clips.Clear(); clips.AddRange(GetCurrentAnimatorClipInfo(layerIndex)); }
        public AnimatorClipInfo[] GetNextAnimatorClipInfo(int layerIndex) { return new AnimatorClipInfo[0]; }
        public int GetCurrentAnimatorClipInfoCount(int layerIndex) { return GetCurrentAnimatorClipInfo(layerIndex).Length; }
        public bool HasState(int layerIndex, int stateID) { return true; }

        public string GetLayerName(int layerIndex) { return layerIndex == 0 ? "Base Layer" : "Layer " + layerIndex; }
        public int GetLayerIndex(string layerName) { return layerName == "Base Layer" ? 0 : -1; }
        public float GetLayerWeight(int layerIndex) { return m_LayerWeights.TryGetValue(layerIndex, out var w) ? w : layerIndex == 0 ? 1f : 0f; }
        public void SetLayerWeight(int layerIndex, float weight) { m_LayerWeights[layerIndex] = weight; }

        public void Update(float deltaTime) { Step(); }
        public void Rebind() { m_Values.Clear(); m_StateNames.Clear(); m_StateStart.Clear(); }
        public void WriteDefaultValues() { }
        public void StartPlayback() { }
        public void StopPlayback() { }
        public void StartRecording(int frameCount) { }
        public void StopRecording() { }
        public void ApplyBuiltinRootMotion() { }

        // ---- bones and IK ----

        public Transform GetBoneTransform(HumanBodyBones humanBoneId)
        {
            if (!isHuman) return null;
            string humanName = humanBoneId.ToString();
            string boneName = null;
            var human = avatar.humanDescription.human;
            if (human != null)
                foreach (var hb in human)
                    if (string.Equals(hb.humanName?.Replace(" ", ""), humanName, StringComparison.OrdinalIgnoreCase)) { boneName = hb.boneName; break; }
            return boneName == null ? null : FindDeep(transform, boneName);
        }

        static Transform FindDeep(Transform t, string name)
        {
            if (t.name == name) return t;
            foreach (Transform c in t) { var r = FindDeep(c, name); if (r != null) return r; }
            return null;
        }

        public void SetIKPosition(AvatarIKGoal goal, Vector3 goalPosition) { m_IKPos[goal] = goalPosition; }
        public Vector3 GetIKPosition(AvatarIKGoal goal) { return m_IKPos.TryGetValue(goal, out var p) ? p : Vector3.zero; }
        public void SetIKRotation(AvatarIKGoal goal, Quaternion goalRotation) { }
        public Quaternion GetIKRotation(AvatarIKGoal goal) { return Quaternion.identity; }
        public void SetIKPositionWeight(AvatarIKGoal goal, float value) { }
        public void SetIKRotationWeight(AvatarIKGoal goal, float value) { }
        public void SetIKHintPosition(AvatarIKHint hint, Vector3 hintPosition) { }
        public void SetIKHintPositionWeight(AvatarIKHint hint, float value) { }
        public void SetLookAtPosition(Vector3 lookAtPosition) { }
        public void SetLookAtWeight(float weight) { }
        public void SetLookAtWeight(float weight, float bodyWeight) { }
        public void SetLookAtWeight(float weight, float bodyWeight, float headWeight) { }
        public void SetLookAtWeight(float weight, float bodyWeight, float headWeight, float eyesWeight) { }
        public void SetLookAtWeight(float weight, float bodyWeight, float headWeight, float eyesWeight, float clampWeight) { }
        public void SetBoneLocalRotation(HumanBodyBones humanBoneId, Quaternion rotation) { var t = GetBoneTransform(humanBoneId); if (t != null) t.localRotation = rotation; }
        public void MatchTarget(Vector3 matchPosition, Quaternion matchRotation, AvatarTarget targetBodyPart, MatchTargetWeightMask weightMask, float startNormalizedTime) { }
    }

    public enum AvatarTarget { Root = 0, Body = 1, LeftFoot = 2, RightFoot = 3, LeftHand = 4, RightHand = 5 }

    public struct MatchTargetWeightMask
    {
        public MatchTargetWeightMask(Vector3 positionXYZWeight, float rotationWeight) { this.positionXYZWeight = positionXYZWeight; this.rotationWeight = rotationWeight; }
        public Vector3 positionXYZWeight { get; set; }
        public float rotationWeight { get; set; }
    }

    // ---- legacy Animation ----

    public sealed class AnimationState
    {
        public AnimationClip clip { get; internal set; }
        public string name { get; set; }
        public bool enabled { get; set; }
        public float weight { get; set; } = 1f;
        public WrapMode wrapMode { get; set; }
        public float time { get; set; }
        public float normalizedTime { get { return length > 0 ? time / length : 0f; } set { time = value * length; } }
        public float speed { get; set; } = 1f;
        public float length { get { return clip != null ? clip.length : 0f; } }
        public int layer { get; set; }
    }

    public enum PlayMode { StopSameLayer = 0, StopAll = 4 }
    public enum AnimationCullingType { AlwaysAnimate = 0, BasedOnRenderers = 1 }

    public sealed class Animation : Behaviour, IEnumerable
    {
        readonly List<AnimationState> m_States = new List<AnimationState>();
        AnimationState m_Playing;

        public AnimationClip clip { get; set; }
        public bool playAutomatically { get; set; } = true;
        public WrapMode wrapMode { get; set; }
        public bool animatePhysics { get; set; }
        public AnimationCullingType cullingType { get; set; }
        /// <summary>
        /// Ends once length seconds pass unless the wrap mode is Loop, so ClampForever and PingPong
        /// clips stop counting as playing, unlike in Unity.
        /// </summary>
        public bool isPlaying { get { return m_Playing != null && (m_Playing.wrapMode == WrapMode.Loop || Time.time - m_PlayStart < m_Playing.length); } }
        float m_PlayStart;

        public AnimationState this[string name] { get { return m_States.Find(s => s.name == name); } }

        public void AddClip(AnimationClip clip, string newName) { m_States.RemoveAll(s => s.name == newName); m_States.Add(new AnimationState { clip = clip, name = newName, wrapMode = clip != null ? clip.wrapMode : WrapMode.Default }); }
        public void RemoveClip(string clipName) { m_States.RemoveAll(s => s.name == clipName); }
        public int GetClipCount() { return m_States.Count; }
        public AnimationClip GetClip(string name) { return this[name]?.clip; }

        public bool Play() { return clip != null && Play(clip.name); }
        public bool Play(PlayMode mode) { return Play(); }
        public bool Play(string animation, PlayMode mode = PlayMode.StopSameLayer)
        {
            var s = this[animation];
            if (s == null && clip != null && clip.name == animation) { AddClip(clip, animation); s = this[animation]; }
            if (s == null) return false;
            m_Playing = s; s.enabled = true; s.time = 0f; m_PlayStart = Time.time;
            return true;
        }

        public void CrossFade(string animation, float fadeLength = 0.3f, PlayMode mode = PlayMode.StopSameLayer) { Play(animation, mode); }
        public AnimationState PlayQueued(string animation) { Play(animation); return this[animation]; }
        public void Stop() { m_Playing = null; }
        public void Stop(string name) { if (m_Playing != null && m_Playing.name == name) m_Playing = null; }
        public void Rewind() { m_PlayStart = Time.time; }
        public void Rewind(string name) { Rewind(); }
        public void Sample() { }
        public bool IsPlaying(string name) { return isPlaying && m_Playing.name == name; }
        public IEnumerator GetEnumerator() { return m_States.ToArray().GetEnumerator(); }
    }

    // ---- curves ----

    public enum WeightedMode { None = 0, In = 1, Out = 2, Both = 3 }

    [Serializable]
    public struct Keyframe
    {
        public Keyframe(float time, float value) : this(time, value, 0f, 0f) { }
        public Keyframe(float time, float value, float inTangent, float outTangent) { this.time = time; this.value = value; this.inTangent = inTangent; this.outTangent = outTangent; inWeight = outWeight = 1f / 3f; weightedMode = WeightedMode.None; }
        public float time { get; set; }
        public float value { get; set; }
        public float inTangent { get; set; }
        public float outTangent { get; set; }
        public float inWeight { get; set; }
        public float outWeight { get; set; }
        public WeightedMode weightedMode { get; set; }
    }

    [Serializable]
    public class AnimationCurve
    {
        List<Keyframe> m_Keys = new List<Keyframe>();

        public AnimationCurve() { }
        public AnimationCurve(params Keyframe[] keys) { this.keys = keys; }

        public Keyframe[] keys { get { return m_Keys.ToArray(); } set { m_Keys = new List<Keyframe>(value ?? new Keyframe[0]); m_Keys.Sort((a, b) => a.time.CompareTo(b.time)); } }
        public int length { get { return m_Keys.Count; } }
        public Keyframe this[int index] { get { return m_Keys[index]; } }
        public WrapMode preWrapMode { get; set; } = WrapMode.ClampForever;
        public WrapMode postWrapMode { get; set; } = WrapMode.ClampForever;

        public int AddKey(float time, float value) { return AddKey(new Keyframe(time, value)); }

        public int AddKey(Keyframe key)
        {
            if (m_Keys.Exists(k => k.time == key.time)) return -1;
            m_Keys.Add(key);
            m_Keys.Sort((a, b) => a.time.CompareTo(b.time));
            return m_Keys.IndexOf(key);
        }

        /// <summary>
        /// The key is removed before being re-added, so if another key sits at the new time it is
        /// lost and -1 returned; Unity keeps it at its old time instead.
        /// </summary>
        public int MoveKey(int index, Keyframe key) { m_Keys.RemoveAt(index); return AddKey(key); }
        public void RemoveKey(int index) { m_Keys.RemoveAt(index); }

        // cubic Hermite between neighbouring keys, clamped outside them
        public float Evaluate(float time)
        {
            if (m_Keys.Count == 0) return 0f;
            if (time <= m_Keys[0].time) return m_Keys[0].value;
            var last = m_Keys[m_Keys.Count - 1];
            if (time >= last.time) return last.value;
            int i = 1;
            while (m_Keys[i].time < time) i++;
            var k0 = m_Keys[i - 1]; var k1 = m_Keys[i];
            float dt = k1.time - k0.time;
            float t = (time - k0.time) / dt;
            float t2 = t * t, t3 = t2 * t;
            float m0 = k0.outTangent * dt, m1 = k1.inTangent * dt;
            if (float.IsInfinity(m0) || float.IsInfinity(m1)) return k0.value;
            return (2 * t3 - 3 * t2 + 1) * k0.value + (t3 - 2 * t2 + t) * m0 + (-2 * t3 + 3 * t2) * k1.value + (t3 - t2) * m1;
        }

        public static AnimationCurve Constant(float timeStart, float timeEnd, float value) { return Linear(timeStart, value, timeEnd, value); }

        public static AnimationCurve Linear(float timeStart, float valueStart, float timeEnd, float valueEnd)
        {
            if (timeStart == timeEnd) return new AnimationCurve(new Keyframe(timeStart, valueStart));
            float tangent = (valueEnd - valueStart) / (timeEnd - timeStart);
            return new AnimationCurve(new Keyframe(timeStart, valueStart, 0f, tangent), new Keyframe(timeEnd, valueEnd, tangent, 0f));
        }

        public static AnimationCurve EaseInOut(float timeStart, float valueStart, float timeEnd, float valueEnd)
        {
            if (timeStart == timeEnd) return new AnimationCurve(new Keyframe(timeStart, valueStart));
            return new AnimationCurve(new Keyframe(timeStart, valueStart, 0f, 0f), new Keyframe(timeEnd, valueEnd, 0f, 0f));
        }

        /// <summary>
        /// Leaves tangents unchanged, whereas Unity recomputes the tangents around that key.
        /// </summary>
        public void SmoothTangents(int index, float weight) { }
    }
}
