// Part of the plain engine stand-in: the stand-in-only frame driver (no counterpart in the engine's API).
// The start program and the tests use it to run frames: Tick(n), TickUntil(condition), RunUntilQuit(maxFrames), Reset().
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Threading;
using UnityEngine.SceneManagement;

namespace UnityEngine.StandIn
{
    public static class EngineLoop
    {
        internal static readonly World World = new World();
        static readonly List<KeyValuePair<Object, double>> s_destroyQueue = new List<KeyValuePair<Object, double>>();
        static bool s_quitHandled;

        /// <summary>Seconds each frame of Tick advances Time by (default 1/60).</summary>
        public static float FrameTime { get; set; } = 1f / 60f;

        /// <summary>Set by Application.Quit; RunUntilQuit stops on it.</summary>
        public static bool QuitRequested { get; internal set; }
        public static int ExitCode { get; internal set; }

        /// <summary>Folder under which Application's paths and PlayerPrefs live. Default: the environment variable
        /// UNITY_STANDIN_DATA, else a folder "unity-standin" in the system's temporary folder.</summary>
        public static string DataFolder { get; set; }

        /// <summary>Folders searched by Resources.Load. Default: the environment variable UNITY_STANDIN_RESOURCES
        /// (paths separated by the system's path separator).</summary>
        public static List<string> ResourceRoots { get; } = new List<string>();

        /// <summary>Scene names by build index, for SceneManager.LoadScene(int) and Scene.buildIndex.</summary>
        public static List<string> BuildScenes { get; } = new List<string>();

        /// <summary>Platform Application.platform reports (default: from the running system).</summary>
        public static RuntimePlatform? Platform { get; set; }

        /// <summary>Values the player's build settings would give.</summary>
        public static string Version { get; set; } = "1.0.0";
        public static string ProductName { get; set; } = "Delta";
        public static string CompanyName { get; set; } = "DefaultCompany";
        public static string Identifier { get; set; } = "com.DefaultCompany.Delta";

        /// <summary>Runs n frames with Time advancing FrameTime each. Returns the frames run (stops early on Quit).</summary>
        public static int Tick(int frames = 1)
        {
            int run = 0;
            for (; run < frames; run++)
            {
                Frame(FrameTime);
                if (QuitRequested) { run++; HandleQuit(); break; }
            }
            return run;
        }

        /// <summary>Runs frames until the condition holds (checked after each frame) or maxFrames pass,
        /// sleeping sleepMs between frames so that worker threads (HTTP) can finish. Returns the condition's last value.</summary>
        public static bool TickUntil(Func<bool> condition, int maxFrames = 600, int sleepMs = 5)
        {
            for (int i = 0; i < maxFrames; i++)
            {
                if (condition()) return true;
                Frame(FrameTime);
                if (QuitRequested) { HandleQuit(); break; }
                if (sleepMs > 0) Thread.Sleep(sleepMs);
            }
            return condition();
        }

        /// <summary>Runs frames in real time (paced to Application.targetFrameRate, else 60 per second; Time follows the
        /// clock) until Application.Quit or maxFrames. Returns the frames run.</summary>
        public static int RunUntilQuit(int maxFrames = int.MaxValue, bool realTime = true)
        {
            var sw = Stopwatch.StartNew();
            double last = 0;
            int run = 0;
            while (run < maxFrames && !QuitRequested)
            {
                float dt = FrameTime;
                if (realTime)
                {
                    int rate = Application.targetFrameRate > 0 ? Application.targetFrameRate : 60;
                    double target = last + 1.0 / rate;
                    double now = sw.Elapsed.TotalSeconds;
                    if (now < target) { Thread.Sleep((int)Math.Ceiling((target - now) * 1000)); now = sw.Elapsed.TotalSeconds; }
                    dt = (float)(now - last);
                    last = now;
                }
                Frame(dt);
                run++;
            }
            if (QuitRequested) HandleQuit();
            return run;
        }

        static void HandleQuit()
        {
            if (s_quitHandled) return;
            s_quitHandled = true;
            Lifecycle.Broadcast("OnApplicationQuit", null);
            Application.RaiseQuitting();
            PlayerPrefs.Save();
        }

        /// <summary>Destroys every object without callbacks and returns the engine to its start state (for tests).</summary>
        public static void Reset()
        {
            World.Clear();
            Lifecycle.s_pendingStart.Clear();
            Scheduler.Clear();
            MainThread.Clear();
            s_destroyQueue.Clear();
            s_frameHooks.Clear();
            Time.Reset();
            // no key, button or touch held over from before (their edges are kept by frame number)
            Input.ResetInputAxes();
            Input.touches_.Clear();
            SceneManager.Reset();
            PlayerPrefs.Unload();
            AssetBundle.Reset();
            Networking.UnityWebRequest.ClearCookieCache();
            QuitRequested = false;
            ExitCode = 0;
            s_quitHandled = false;
            Application.targetFrameRate = -1;
        }

        /// <summary>Calls the static methods marked [RuntimeInitializeOnLoadMethod] in the given assemblies
        /// (BeforeSceneLoad ones first), as the engine does when the player starts.</summary>
        public static void RunRuntimeInitializers(params Assembly[] assemblies)
        {
            var list = new List<KeyValuePair<RuntimeInitializeLoadType, MethodInfo>>();
            foreach (var asm in assemblies)
            {
                Type[] types;
                try { types = asm.GetTypes(); }
                catch (ReflectionTypeLoadException e) { types = Array.FindAll(e.Types, t => t != null); }
                foreach (var t in types)
                    foreach (var m in t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        var a = (RuntimeInitializeOnLoadMethodAttribute)Attribute.GetCustomAttribute(m, typeof(RuntimeInitializeOnLoadMethodAttribute));
                        if (a != null && m.GetParameters().Length == 0) list.Add(new KeyValuePair<RuntimeInitializeLoadType, MethodInfo>(a.loadType, m));
                    }
            }
            list.Sort((x, y) => Rank(x.Key).CompareTo(Rank(y.Key)));
            foreach (var kv in list)
            {
                try { kv.Value.Invoke(null, null); }
                catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
            }
        }

        static int Rank(RuntimeInitializeLoadType t)
        {
            switch (t)
            {
                case RuntimeInitializeLoadType.SubsystemRegistration: return 0;
                case RuntimeInitializeLoadType.AfterAssembliesLoaded: return 1;
                case RuntimeInitializeLoadType.BeforeSplashScreen: return 2;
                case RuntimeInitializeLoadType.BeforeSceneLoad: return 3;
                default: return 4;
            }
        }

        static readonly List<Func<bool>> s_frameHooks = new List<Func<bool>>();

        // engine-side work run once a frame after Update (a hook returning false is removed)
        internal static void AddFrameHook(Func<bool> hook) { s_frameHooks.Add(hook); }

        static void RunFrameHooks()
        {
            foreach (var h in s_frameHooks.ToArray())
            {
                bool keep;
                try { keep = h(); }
                catch (Exception e) { Debug.LogException(e); keep = false; }
                if (!keep) s_frameHooks.Remove(h);
            }
        }

        internal static void QueueDestroy(Object obj, float t)
        {
            s_destroyQueue.Add(new KeyValuePair<Object, double>(obj, t <= 0f ? double.NegativeInfinity : Time.timeAsDouble + t));
        }

        static void Frame(float dt)
        {
            if (SynchronizationContext.Current != MainThread.Context) SynchronizationContext.SetSynchronizationContext(MainThread.Context);
            MainThread.s_threadId = Thread.CurrentThread.ManagedThreadId;

            Time.frameCount++;
            Time.s_unscaledDeltaTime = dt;
            Time.s_unscaledTime += dt;
            Time.s_deltaTime = Math.Min(dt, Time.maximumDeltaTime) * Time.timeScale;
            Time.s_time += Time.s_deltaTime;

            MainThread.Pump();
            SceneManager.ProcessPending();
            Lifecycle.RunStarts();

            int steps = 0;
            while (Time.fixedDeltaTime > 0f && Time.s_fixedTime + Time.fixedDeltaTime <= Time.s_time + 1e-9)
            {
                if (++steps > 10) { Time.s_fixedTime = Time.s_time; break; }
                Time.s_fixedTime += Time.fixedDeltaTime;
                Scheduler.s_fixedStep++;
                Time.s_inFixedStep = true;
                try
                {
                    Lifecycle.RunPhase("FixedUpdate");
                    Scheduler.ResumeFixed();
                }
                finally { Time.s_inFixedStep = false; }
            }

            Lifecycle.RunPhase("Update");
            RunFrameHooks();
            Scheduler.RunInvokes();
            Scheduler.ResumeUpdate();
            Lifecycle.RunPhase("LateUpdate");
            Render();
            Scheduler.ResumeEndOfFrame();
            ProcessDestroys();
        }

        // the engine's render step without drawing: canvases are told, and each enabled camera's callbacks and its
        // object's OnPreCull/OnPreRender/OnPostRender messages run in the engine's order
        static void Render()
        {
            Canvas.ForceUpdateCanvases();
            var cams = new List<Camera>();
            foreach (var o in World.FindObjects(typeof(Camera), false)) if (((Camera)o).enabled) cams.Add((Camera)o);
            cams.Sort((a, b) => a.depth.CompareTo(b.depth));
            foreach (var cam in cams)
            {
                if (cam.m_destroyed || !cam.enabled || !cam.gameObject.activeInHierarchy) continue;
                try
                {
                    Camera.onPreCull?.Invoke(cam);
                    Lifecycle.SendToObject(cam.gameObject, "OnPreCull");
                    Camera.onPreRender?.Invoke(cam);
                    Lifecycle.SendToObject(cam.gameObject, "OnPreRender");
                    Camera.onPostRender?.Invoke(cam);
                    Lifecycle.SendToObject(cam.gameObject, "OnPostRender");
                }
                catch (Exception e) { Debug.LogException(e); }
            }
        }

        static void ProcessDestroys()
        {
            var due = new List<Object>();
            for (int i = 0; i < s_destroyQueue.Count; i++)
            {
                if (Time.timeAsDouble >= s_destroyQueue[i].Value)
                {
                    due.Add(s_destroyQueue[i].Key);
                    s_destroyQueue.RemoveAt(i--);
                }
            }
            foreach (var o in due)
                if (!o.m_destroyed) o.DestroyNow();
        }
    }
}
