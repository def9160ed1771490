// Part of the plain engine stand-in: Resources (text assets, ScriptableObject, audio clip and audio mixer assets and
// prefabs, see Assets/ScriptableObjectAsset.cs and Assets/PrefabAsset.cs, from Resources folders on disk; anything else is
// not found).
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine.StandIn;

namespace UnityEngine
{
    public static class Resources
    {
        static readonly string[] s_textExtensions = { ".txt", ".json", ".bytes", ".xml", ".csv", ".html", ".htm", ".yaml", ".fnt", ".md" };
        static readonly string[] s_assetExtensions = { ".prefab.json", ".asset.json" };

        static IEnumerable<string> Roots()
        {
            foreach (var r in EngineLoop.ResourceRoots) yield return r;
            var env = Environment.GetEnvironmentVariable("UNITY_STANDIN_RESOURCES");
            if (!string.IsNullOrEmpty(env))
                foreach (var r in env.Split(Path.PathSeparator))
                    if (r.Length > 0) yield return r;
        }

        static string FindFile(string path)
        {
            foreach (var root in Roots())
                foreach (var ext in s_textExtensions)
                {
                    string f = Path.Combine(root, path + ext);
                    if (File.Exists(f)) return f;
                }
            return null;
        }

        static TextAsset LoadText(string file, string name)
        {
            var t = new TextAsset(File.ReadAllBytes(file));
            t.name = name;
            return t;
        }

        public static Object Load(string path) { return Load(path, typeof(Object)); }

        public static T Load<T>(string path) where T : Object { return Load(path, typeof(T)) as T; }

        public static Object Load(string path, Type systemTypeInstance)
        {
            if (path == null) return null;
            var asset = ScriptableObjectAsset.Load(Roots(), path, systemTypeInstance) ?? PrefabAsset.Load(Roots(), path, systemTypeInstance);
            if (asset != null || !systemTypeInstance.IsAssignableFrom(typeof(TextAsset))) return asset;
            var f = FindFile(path);
            return f == null ? null : LoadText(f, Path.GetFileName(path));
        }

        public static ResourceRequest LoadAsync(string path) { return LoadAsync(path, typeof(Object)); }

        public static ResourceRequest LoadAsync<T>(string path) where T : Object { return LoadAsync(path, typeof(T)); }

        public static ResourceRequest LoadAsync(string path, Type type)
        {
            // The asset is loaded synchronously, before the request is returned, and only the
            // completion is posted to the main thread, whereas Unity loads in the background and
            // the asset is available once the request is done.
            var r = new ResourceRequest { m_asset = Load(path, type) };
            MainThread.Post(r.Complete);
            return r;
        }

        public static T[] LoadAll<T>(string path) where T : Object
        {
            var list = new List<T>();
            foreach (var o in LoadAll(path, typeof(T))) list.Add((T)o);
            return list.ToArray();
        }

        public static Object[] LoadAll(string path) { return LoadAll(path, typeof(Object)); }

        // the folder's prefabs and assets of the type asked for, and its text assets when those are asked for
        public static Object[] LoadAll(string path, Type systemTypeInstance)
        {
            var list = new List<Object>();
            bool text = systemTypeInstance.IsAssignableFrom(typeof(TextAsset));
            foreach (var root in Roots())
            {
                string dir = Path.Combine(root, path ?? "");
                if (!Directory.Exists(dir)) continue;
                var files = Directory.GetFiles(dir);
                Array.Sort(files, StringComparer.Ordinal);
                foreach (var f in files)
                {
                    string file = Path.GetFileName(f);
                    string ext = Array.Find(s_assetExtensions, e => file.EndsWith(e, StringComparison.Ordinal));
                    if (ext != null)
                    {
                        var asset = Load(Path.Combine(path ?? "", file.Substring(0, file.Length - ext.Length)), systemTypeInstance);
                        if (asset != null) list.Add(asset);
                    }
                    else if (text && Array.IndexOf(s_textExtensions, Path.GetExtension(f).ToLowerInvariant()) >= 0)
                        list.Add(LoadText(f, Path.GetFileNameWithoutExtension(f)));
                }
            }
            return list.ToArray();
        }

        // every live object of the type, inactive ones too (the stand-in has no other loaded assets)
        public static Object[] FindObjectsOfTypeAll(Type type)
        {
            var list = new List<Object>(EngineLoop.World.FindObjects(type, true));
            var arr = Array.CreateInstance(typeof(Object).IsAssignableFrom(type) ? type : typeof(Object), list.Count);
            for (int i = 0; i < list.Count; i++) arr.SetValue(list[i], i);
            return (Object[])arr;
        }

        public static T[] FindObjectsOfTypeAll<T>() where T : Object { return (T[])FindObjectsOfTypeAll(typeof(T)); }

        /// <summary>
        /// Empty body: nothing is unloaded, whereas Unity frees the asset's data from memory.
        /// </summary>
        public static void UnloadAsset(Object assetToUnload) { }

        public static AsyncOperation UnloadUnusedAssets()
        {
            var op = new AsyncOperation();
            MainThread.Post(op.Complete);
            return op;
        }

        /// <summary>
        /// Always null, for any path, whereas Unity returns the named built-in resource.
        /// </summary>
        public static T GetBuiltinResource<T>(string path) where T : Object { return null; }
    }

    public class TextAsset : Object
    {
        readonly byte[] m_bytes;

        public TextAsset() : this("") { }
        public TextAsset(string text) { m_bytes = System.Text.Encoding.UTF8.GetBytes(text ?? ""); }
        internal TextAsset(byte[] bytes) { m_bytes = bytes; }

        public string text
        {
            get
            {
                int skip = m_bytes.Length >= 3 && m_bytes[0] == 0xEF && m_bytes[1] == 0xBB && m_bytes[2] == 0xBF ? 3 : 0;
                return System.Text.Encoding.UTF8.GetString(m_bytes, skip, m_bytes.Length - skip);
            }
        }

        public byte[] bytes { get { return (byte[])m_bytes.Clone(); } }
        public long dataSize { get { return m_bytes.Length; } }
        public override string ToString() { return text; }
    }

    public class ScriptableObject : Object
    {
        internal bool m_awoken;

        public static T CreateInstance<T>() where T : ScriptableObject { return (T)CreateInstance(typeof(T)); }

        public static ScriptableObject CreateInstance(string className)
        {
            foreach (var asm in AppDomain.CurrentDomain.GetAssemblies())
            {
                var t = asm.GetType(className);
                if (t != null && typeof(ScriptableObject).IsAssignableFrom(t)) return CreateInstance(t);
            }
            return null;
        }

        public static ScriptableObject CreateInstance(Type type)
        {
            var so = (ScriptableObject)Activator.CreateInstance(type, true);
            EngineLoop.World.AddOther(so);
            so.CallMessage("Awake");
            so.CallMessage("OnEnable");
            return so;
        }

        void CallMessage(string name)
        {
            for (var t = GetType(); t != null && t != typeof(ScriptableObject); t = t.BaseType)
            {
                var m = t.GetMethod(name, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                if (m == null) continue;
                try { m.Invoke(this, null); }
                catch (System.Reflection.TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
                return;
            }
        }

        internal override void DestroyNow()
        {
            if (m_destroyed) return;
            CallMessage("OnDisable");
            CallMessage("OnDestroy");
            base.DestroyNow();
            EngineLoop.World.RemoveOther(this);
        }

        public void SetDirty() { }
    }
}
