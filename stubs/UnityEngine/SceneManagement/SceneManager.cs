// Part of the plain engine stand-in: scenes. A scene load destroys the objects DontDestroyOnLoad did not keep,
// logs the scene's name and creates nothing, unless a loaded asset bundle holds the scene: then its tree is made.
using System;
using System.Collections.Generic;
using UnityEngine.StandIn;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single = 0, Additive = 1 }
    public enum UnloadSceneOptions { None = 0, UnloadAllEmbeddedSceneObjects = 1 }

    public struct LoadSceneParameters
    {
        public LoadSceneMode loadSceneMode;
        public LoadSceneParameters(LoadSceneMode mode) { loadSceneMode = mode; }
    }

    public struct Scene : IEquatable<Scene>
    {
        readonly int m_Handle;
        internal Scene(int handle) { m_Handle = handle; }

        public int handle { get { return m_Handle; } }
        public string name { get { return SceneManager.NameOf(m_Handle); } }
        /// <summary>
        /// The path is built from the scene's name under a fixed Assets/Scenes folder, unlike
        /// Unity, which gives the scene's real asset path.
        /// </summary>
        public string path { get { return m_Handle == SceneManager.DontDestroyHandle ? "" : "Assets/Scenes/" + name + ".unity"; } }
        public int buildIndex { get { return m_Handle == SceneManager.DontDestroyHandle ? -1 : EngineLoop.BuildScenes.IndexOf(name); } }
        public bool isLoaded { get { return SceneManager.IsLoaded(m_Handle); } }
        public bool isDirty { get { return false; } }
        public int rootCount { get { return GetRootGameObjects().Length; } }
        public bool IsValid() { return m_Handle != 0 && SceneManager.NameOf(m_Handle) != null; }

        public GameObject[] GetRootGameObjects()
        {
            var list = new List<GameObject>();
            GetRootGameObjects(list);
            return list.ToArray();
        }

        public void GetRootGameObjects(List<GameObject> rootGameObjects)
        {
            rootGameObjects.Clear();
            foreach (var go in EngineLoop.World.GameObjects())
                if (go.transform.parent == null && go.scene.m_Handle == m_Handle) rootGameObjects.Add(go);
        }

        public static bool operator ==(Scene a, Scene b) { return a.m_Handle == b.m_Handle; }
        public static bool operator !=(Scene a, Scene b) { return a.m_Handle != b.m_Handle; }
        public bool Equals(Scene other) { return m_Handle == other.m_Handle; }
        public override bool Equals(object other) { return other is Scene s && Equals(s); }
        public override int GetHashCode() { return m_Handle; }
    }

    public static class SceneManager
    {
        internal const int DontDestroyHandle = -1;
        internal static int s_activeHandle = 1;
        static int s_nextHandle = 1;
        static readonly Dictionary<int, string> s_loaded = new Dictionary<int, string> { { 1, "" } };
        static readonly List<KeyValuePair<string, LoadSceneMode>> s_pendingNames = new List<KeyValuePair<string, LoadSceneMode>>();
        static readonly List<AsyncOperation> s_pendingOps = new List<AsyncOperation>();
        static bool s_startSceneAnnounced;

        public static event Action<Scene, LoadSceneMode> sceneLoaded;
        public static event Action<Scene> sceneUnloaded;
        public static event Action<Scene, Scene> activeSceneChanged;

        internal static string NameOf(int handle)
        {
            if (handle == DontDestroyHandle) return "DontDestroyOnLoad";
            if (!s_loaded.TryGetValue(handle, out var n)) return null;
            if (n.Length == 0) n = EngineLoop.BuildScenes.Count > 0 ? EngineLoop.BuildScenes[0] : "SampleScene";
            return n;
        }

        internal static bool IsLoaded(int handle) { return handle == DontDestroyHandle || s_loaded.ContainsKey(handle); }

        public static int sceneCount { get { return s_loaded.Count; } }
        public static int sceneCountInBuildSettings { get { return EngineLoop.BuildScenes.Count; } }

        public static Scene GetActiveScene() { return new Scene(s_activeHandle); }

        public static bool SetActiveScene(Scene scene)
        {
            if (!scene.isLoaded || scene.handle == DontDestroyHandle) return false;
            var old = GetActiveScene();
            s_activeHandle = scene.handle;
            activeSceneChanged?.Invoke(old, scene);
            return true;
        }

        public static Scene GetSceneAt(int index)
        {
            int i = 0;
            foreach (var kv in s_loaded) if (i++ == index) return new Scene(kv.Key);
            return new Scene(0);
        }

        public static Scene GetSceneByName(string name)
        {
            foreach (var kv in s_loaded) if (NameOf(kv.Key) == name) return new Scene(kv.Key);
            return new Scene(0);
        }

        public static Scene GetSceneByBuildIndex(int buildIndex)
        {
            return buildIndex >= 0 && buildIndex < EngineLoop.BuildScenes.Count ? GetSceneByName(EngineLoop.BuildScenes[buildIndex]) : new Scene(0);
        }

        static string NameForIndex(int index)
        {
            return index >= 0 && index < EngineLoop.BuildScenes.Count ? EngineLoop.BuildScenes[index] : "Scene" + index;
        }

        public static void LoadScene(string sceneName) { LoadScene(sceneName, LoadSceneMode.Single); }
        public static void LoadScene(int sceneBuildIndex) { LoadScene(NameForIndex(sceneBuildIndex), LoadSceneMode.Single); }
        public static void LoadScene(int sceneBuildIndex, LoadSceneMode mode) { LoadScene(NameForIndex(sceneBuildIndex), mode); }
        /// <summary>
        /// This overload always returns an invalid scene with handle 0, unlike Unity, which returns
        /// a handle to the scene being loaded.
        /// </summary>
        public static Scene LoadScene(string sceneName, LoadSceneParameters parameters) { LoadScene(sceneName, parameters.loadSceneMode); return new Scene(0); }

        // the load happens at the start of the next frame, as in the engine
        public static void LoadScene(string sceneName, LoadSceneMode mode) { s_pendingNames.Add(new KeyValuePair<string, LoadSceneMode>(sceneName, mode)); s_pendingOps.Add(null); }

        public static AsyncOperation LoadSceneAsync(string sceneName) { return LoadSceneAsync(sceneName, LoadSceneMode.Single); }
        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex) { return LoadSceneAsync(NameForIndex(sceneBuildIndex), LoadSceneMode.Single); }
        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex, LoadSceneMode mode) { return LoadSceneAsync(NameForIndex(sceneBuildIndex), mode); }
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneParameters parameters) { return LoadSceneAsync(sceneName, parameters.loadSceneMode); }

        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
        {
            var op = new AsyncOperation();
            // Progress is set to 0.9 at once, unlike Unity, where it climbs toward 0.9 while the
            // scene loads.
            op.m_progress = 0.9f;
            s_pendingNames.Add(new KeyValuePair<string, LoadSceneMode>(sceneName, mode));
            s_pendingOps.Add(op);
            return op;
        }

        public static AsyncOperation UnloadSceneAsync(string sceneName) { return UnloadSceneAsync(GetSceneByName(sceneName)); }
        public static AsyncOperation UnloadSceneAsync(int sceneBuildIndex) { return UnloadSceneAsync(GetSceneByBuildIndex(sceneBuildIndex)); }

        public static AsyncOperation UnloadSceneAsync(Scene scene)
        {
            if (!scene.IsValid() || scene.handle == DontDestroyHandle) return null;
            // The scene's objects are destroyed, and sceneUnloaded is raised, before this method
            // returns; only the operation's completion waits for a later post. Unity does the
            // unloading over the following frames.
            foreach (var go in scene.GetRootGameObjects()) Object.DestroyImmediate(go);
            s_loaded.Remove(scene.handle);
            if (s_activeHandle == scene.handle)
                foreach (var kv in s_loaded) { s_activeHandle = kv.Key; break; }
            sceneUnloaded?.Invoke(scene);
            var op = new AsyncOperation();
            MainThread.Post(op.Complete);
            return op;
        }

        internal static void ProcessPending()
        {
            // the start scene counts as loaded on the first frame, after its objects' Awake and before their Start
            if (!s_startSceneAnnounced)
            {
                s_startSceneAnnounced = true;
                if (s_loaded.ContainsKey(1)) sceneLoaded?.Invoke(new Scene(1), LoadSceneMode.Single);
            }
            for (int i = 0; i < s_pendingNames.Count; i++)
            {
                var op = s_pendingOps[i];
                if (op != null && !op.allowSceneActivation) continue;
                var kv = s_pendingNames[i];
                s_pendingNames.RemoveAt(i);
                s_pendingOps.RemoveAt(i);
                i--;
                Load(kv.Key, kv.Value);
                op?.Complete();
            }
        }

        static void Load(string name, LoadSceneMode mode)
        {
            var old = GetActiveScene();
            if (mode == LoadSceneMode.Single)
            {
                foreach (var go in EngineLoop.World.GameObjects())
                    if (!go.m_destroyed && go.transform.parent == null && go.scene.handle != DontDestroyHandle) Object.DestroyImmediate(go);
                var unloaded = new List<int>(s_loaded.Keys);
                s_loaded.Clear();
                foreach (var h in unloaded) sceneUnloaded?.Invoke(new Scene(h));
            }
            int handle = ++s_nextHandle;
            // Any name loads: a name that is neither a build scene nor in a loaded bundle gives an
            // empty scene under that name. Unity logs an error instead and loads nothing.
            string tree = AssetBundle.SceneTree(name, out var bundleScene);
            if (tree != null) name = bundleScene;
            s_loaded[handle] = name;
            Debug.Log("[stand-in] scene loaded: " + name);
            var scene = new Scene(handle);
            int active = s_activeHandle;
            s_activeHandle = handle;
            if (mode == LoadSceneMode.Single) Time.s_timeSinceLevelLoadStart = Time.s_time;
            // a scene from a loaded asset bundle: an instance of its tree, made in the new scene
            if (tree != null)
            {
                var template = PrefabAsset.Template(tree, "scene " + name);
                Object.Instantiate(template).name = template.name;
            }
            if (mode != LoadSceneMode.Single) s_activeHandle = active;
            sceneLoaded?.Invoke(scene, mode);
            if (mode == LoadSceneMode.Single) activeSceneChanged?.Invoke(old, scene);
        }

        internal static void Reset()
        {
            s_loaded.Clear();
            s_loaded[1] = "";
            s_activeHandle = 1;
            s_nextHandle = 1;
            s_pendingNames.Clear();
            s_pendingOps.Clear();
            s_startSceneAnnounced = false;
        }
    }
}
