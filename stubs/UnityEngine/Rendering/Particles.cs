// Part of the plain engine stand-in: ParticleSystem as plain state (play state and time; no particles are simulated).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum ParticleSystemSimulationSpace { Local = 0, World = 1, Custom = 2 }
    public enum ParticleSystemStopBehavior { StopEmittingAndClear = 0, StopEmitting = 1 }
    public enum ParticleSystemCurveMode { Constant = 0, Curve = 1, TwoCurves = 2, TwoConstants = 3 }
    public enum ParticleSystemGradientMode { Color = 0, Gradient = 1, TwoColors = 2, TwoGradients = 3, RandomColor = 4 }
    public enum ParticleSystemScalingMode { Hierarchy = 0, Local = 1, Shape = 2 }
    public enum ParticleSystemStopAction { None = 0, Disable = 1, Destroy = 2, Callback = 3 }

    public sealed class ParticleSystem : Component
    {
        [Serializable]
        public struct MinMaxCurve
        {
            public MinMaxCurve(float constant) { mode = ParticleSystemCurveMode.Constant; constantMin = constantMax = constant; curveMultiplier = 1f; curve = null; }
            public MinMaxCurve(float min, float max) { mode = ParticleSystemCurveMode.TwoConstants; constantMin = min; constantMax = max; curveMultiplier = 1f; curve = null; }
            public ParticleSystemCurveMode mode { get; set; }
            public float constant { get { return constantMax; } set { constantMin = constantMax = value; } }
            public float constantMin { get; set; }
            public float constantMax { get; set; }
            public float curveMultiplier { get; set; }
            public AnimationCurve curve { get; set; }
            public float Evaluate(float time) { return Evaluate(time, 1f); }
            public float Evaluate(float time, float lerpFactor) { return mode == ParticleSystemCurveMode.Curve && curve != null ? curve.Evaluate(time) * curveMultiplier : Mathf.Lerp(constantMin, constantMax, lerpFactor); }
            public static implicit operator MinMaxCurve(float constant) { return new MinMaxCurve(constant); }
        }

        [Serializable]
        public struct MinMaxGradient
        {
            public MinMaxGradient(Color color) { mode = ParticleSystemGradientMode.Color; colorMin = colorMax = color; gradient = null; }
            public MinMaxGradient(Color min, Color max) { mode = ParticleSystemGradientMode.TwoColors; colorMin = min; colorMax = max; gradient = null; }
            public ParticleSystemGradientMode mode { get; set; }
            public Color color { get { return colorMax; } set { colorMin = colorMax = value; } }
            public Color colorMin { get; set; }
            public Color colorMax { get; set; }
            public Gradient gradient { get; set; }
            public static implicit operator MinMaxGradient(Color color) { return new MinMaxGradient(color); }
        }

        internal sealed class Settings
        {
            public float duration = 5f, simulationSpeed = 1f, gravityModifier, startRotation, rateOverTime = 10f, rateOverDistance;
            public bool loop = true, playOnAwake = true, emissionEnabled = true, prewarm, useUnscaledTime;
            public int maxParticles = 1000;
            public MinMaxCurve startLifetime = 5f, startSpeed = 5f, startSize = 1f, startDelay = 0f;
            public MinMaxGradient startColor = Color.white;
            public ParticleSystemSimulationSpace simulationSpace;
            public ParticleSystemScalingMode scalingMode = ParticleSystemScalingMode.Local;
            public ParticleSystemStopAction stopAction;
        }

        public struct MainModule
        {
            readonly Settings s;
            internal MainModule(Settings s) { this.s = s; }
            public float duration { get { return s.duration; } set { s.duration = value; } }
            public bool loop { get { return s.loop; } set { s.loop = value; } }
            public bool prewarm { get { return s.prewarm; } set { s.prewarm = value; } }
            public bool playOnAwake { get { return s.playOnAwake; } set { s.playOnAwake = value; } }
            public float simulationSpeed { get { return s.simulationSpeed; } set { s.simulationSpeed = value; } }
            public bool useUnscaledTime { get { return s.useUnscaledTime; } set { s.useUnscaledTime = value; } }
            public int maxParticles { get { return s.maxParticles; } set { s.maxParticles = value; } }
            public MinMaxCurve startLifetime { get { return s.startLifetime; } set { s.startLifetime = value; } }
            public MinMaxCurve startSpeed { get { return s.startSpeed; } set { s.startSpeed = value; } }
            public MinMaxCurve startSize { get { return s.startSize; } set { s.startSize = value; } }
            public MinMaxCurve startDelay { get { return s.startDelay; } set { s.startDelay = value; } }
            public MinMaxGradient startColor { get { return s.startColor; } set { s.startColor = value; } }
            /// <summary>
            /// Only the constant of the curve is kept, so curve modes set here read back as a
            /// constant; Unity keeps the whole curve.
            /// </summary>
            public MinMaxCurve gravityModifier { get { return s.gravityModifier; } set { s.gravityModifier = value.constant; } }
            public ParticleSystemSimulationSpace simulationSpace { get { return s.simulationSpace; } set { s.simulationSpace = value; } }
            public ParticleSystemScalingMode scalingMode { get { return s.scalingMode; } set { s.scalingMode = value; } }
            public ParticleSystemStopAction stopAction { get { return s.stopAction; } set { s.stopAction = value; } }
        }

        public struct EmissionModule
        {
            readonly Settings s;
            internal EmissionModule(Settings s) { this.s = s; }
            public bool enabled { get { return s.emissionEnabled; } set { s.emissionEnabled = value; } }
            public MinMaxCurve rateOverTime { get { return s.rateOverTime; } set { s.rateOverTime = value.constant; } }
            public float rateOverTimeMultiplier { get { return s.rateOverTime; } set { s.rateOverTime = value; } }
            public MinMaxCurve rateOverDistance { get { return s.rateOverDistance; } set { s.rateOverDistance = value.constant; } }
        }

        readonly Settings m_Settings = new Settings();
        [NonSerialized] bool m_Playing, m_Paused;
        [NonSerialized] double m_StartTime;
        [NonSerialized] float m_PausedAt;
        [NonSerialized] bool m_AutoStarted;

        public MainModule main { get { return new MainModule(m_Settings); } }
        public EmissionModule emission { get { return new EmissionModule(m_Settings); } }
        public bool useAutoRandomSeed { get; set; } = true;
        public uint randomSeed { get; set; }

        void AutoStart()
        {
            if (m_AutoStarted) return;
            m_AutoStarted = true;
            if (m_Settings.playOnAwake && gameObject.activeInHierarchy) { m_Playing = true; m_StartTime = Time.timeAsDouble; }
        }

        public float time
        {
            get
            {
                AutoStart();
                if (m_Paused) return m_PausedAt;
                if (!m_Playing) return 0f;
                float t = (float)(Time.timeAsDouble - m_StartTime) * m_Settings.simulationSpeed;
                // With loop on, the elapsed time wraps at duration; without it, the time stops at
                // duration. For example, with duration 5, speed 1 and 12 seconds elapsed, the
                // result is 2 with loop on and 5 with loop off.
                return m_Settings.loop ? t % Math.Max(1e-6f, m_Settings.duration) : Math.Min(t, m_Settings.duration);
            }
            set { m_StartTime = Time.timeAsDouble - value / Math.Max(1e-6f, m_Settings.simulationSpeed); m_PausedAt = value; }
        }

        public bool isPlaying
        {
            get
            {
                AutoStart();
                if (!m_Playing || m_Paused) return false;
                if (m_Settings.loop) return true;
                // Unity tracks live particles, but here a non-looping system counts as playing
                // until duration plus the largest start lifetime has passed in scaled time.
                return (Time.timeAsDouble - m_StartTime) * m_Settings.simulationSpeed < m_Settings.duration + m_Settings.startLifetime.constantMax;
            }
        }

        public bool isEmitting { get { return isPlaying && m_Settings.emissionEnabled; } }
        public bool isStopped { get { return !isPlaying && !m_Paused; } }
        public bool isPaused { get { return m_Paused; } }
        /// <summary>
        /// An estimate rather than a count of live particles: the emission rate times the lesser of
        /// the current time and the largest lifetime, capped at maxParticles. For example, a rate
        /// of 10 at time 2 with lifetime 5 gives 20.
        /// </summary>
        public int particleCount { get { return isEmitting ? Math.Min(m_Settings.maxParticles, (int)(m_Settings.rateOverTime * Math.Min(time, m_Settings.startLifetime.constantMax))) : 0; } }

        IEnumerable<ParticleSystem> Systems(bool withChildren) { return withChildren ? GetComponentsInChildren<ParticleSystem>() : new[] { this }; }

        public void Play() { Play(true); }
        public void Play(bool withChildren)
        {
            foreach (var p in Systems(withChildren))
            {
                p.m_AutoStarted = true;
                if (p.m_Paused) { p.m_Paused = false; p.m_StartTime = Time.timeAsDouble - p.m_PausedAt / Math.Max(1e-6f, p.m_Settings.simulationSpeed); }
                else if (!p.isPlaying) p.m_StartTime = Time.timeAsDouble;
                p.m_Playing = true;
            }
        }

        public void Stop() { Stop(true, ParticleSystemStopBehavior.StopEmitting); }
        public void Stop(bool withChildren) { Stop(withChildren, ParticleSystemStopBehavior.StopEmitting); }
        /// <summary>
        /// stopBehavior is ignored and nothing is cleared, unlike Unity, where StopEmittingAndClear
        /// also removes live particles.
        /// </summary>
        public void Stop(bool withChildren, ParticleSystemStopBehavior stopBehavior)
        {
            foreach (var p in Systems(withChildren)) { p.m_AutoStarted = true; p.m_Playing = false; p.m_Paused = false; }
        }

        public void Pause() { Pause(true); }
        public void Pause(bool withChildren)
        {
            foreach (var p in Systems(withChildren)) { p.m_PausedAt = p.time; p.m_Paused = true; }
        }

        public void Clear() { Clear(true); }
        /// <summary>
        /// Clear and Emit do nothing, unlike Unity, which removes or spawns particles.
        /// </summary>
        public void Clear(bool withChildren) { }
        public bool IsAlive() { return IsAlive(true); }
        public bool IsAlive(bool withChildren) { foreach (var p in Systems(withChildren)) if (p.isPlaying) return true; return false; }
        public void Emit(int count) { }
        public void Simulate(float t) { Simulate(t, true, true); }
        public void Simulate(float t, bool withChildren) { Simulate(t, withChildren, true); }
        public void Simulate(float t, bool withChildren, bool restart)
        {
            foreach (var p in Systems(withChildren))
            {
                p.m_AutoStarted = true;
                float at = restart ? t : p.time + t;
                p.m_Paused = true;
                p.m_PausedAt = at;
                p.m_Playing = true;
            }
        }
    }
}
