// Part of the plain engine stand-in: Time, advanced by the stand-in's frame driver.
using System.Diagnostics;

namespace UnityEngine
{
    public static class Time
    {
        internal static readonly Stopwatch s_clock = Stopwatch.StartNew();
        internal static double s_time, s_unscaledTime, s_fixedTime, s_timeSinceLevelLoadStart;
        internal static float s_deltaTime, s_unscaledDeltaTime;
        internal static bool s_inFixedStep;
        static float s_timeScale = 1f;

        public static float time { get { return (float)(s_inFixedStep ? s_fixedTime : s_time); } }
        public static double timeAsDouble { get { return s_inFixedStep ? s_fixedTime : s_time; } }
        public static float deltaTime { get { return s_inFixedStep ? fixedDeltaTime : s_deltaTime; } }
        public static float unscaledTime { get { return (float)s_unscaledTime; } }
        public static double unscaledTimeAsDouble { get { return s_unscaledTime; } }
        public static float unscaledDeltaTime { get { return s_unscaledDeltaTime; } }
        /// <summary>
        /// Returns the raw frame delta with no smoothing, whereas Unity averages it over recent
        /// frames.
        /// </summary>
        public static float smoothDeltaTime { get { return s_deltaTime; } }
        public static float fixedTime { get { return (float)s_fixedTime; } }
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float fixedUnscaledDeltaTime { get { return fixedDeltaTime; } }
        public static float maximumDeltaTime { get; set; } = 0.3333333f;
        public static float realtimeSinceStartup { get { return (float)s_clock.Elapsed.TotalSeconds; } }
        public static double realtimeSinceStartupAsDouble { get { return s_clock.Elapsed.TotalSeconds; } }
        public static float timeSinceLevelLoad { get { return (float)(s_time - s_timeSinceLevelLoadStart); } }
        public static int frameCount { get; internal set; }
        public static int renderedFrameCount { get { return frameCount; } }
        public static float captureDeltaTime { get; set; }
        public static int captureFramerate { get; set; }
        public static bool inFixedTimeStep { get { return s_inFixedStep; } }

        public static float timeScale
        {
            get { return s_timeScale; }
            set { s_timeScale = value < 0f ? 0f : value; }
        }

        internal static void Reset()
        {
            s_time = s_unscaledTime = s_fixedTime = s_timeSinceLevelLoadStart = 0;
            s_deltaTime = s_unscaledDeltaTime = 0f;
            s_inFixedStep = false;
            s_timeScale = 1f;
            fixedDeltaTime = 0.02f;
            frameCount = 0;
        }
    }
}
