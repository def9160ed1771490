// Part of the plain engine stand-in: asset bundles and the bundle cache. The engine's bundle files are not read: a
// bundle here is UTF-8 JSON text of its own plain format, writable by any program (the GameServer stand-in writes it):
//   {"name": "world/w1",                                  the bundle's name (else the file or URL's last segment)
//    "assets": {"Assets/Worlds/Thing.prefab": {"prefab": {...a prefab tree, as <path>.prefab.json...}},
//               "Assets/Data/Setting.asset":  {"asset":  {...a ScriptableObject, as <path>.asset.json...}}},
//    "scenes": {"Assets/Worlds/W1.unity": {...a prefab tree...}},
//    "manifest": {"world/w1": {"hash": "32 hex digits", "dependencies": ["shared"]}, ...}}
// All members are optional. LoadAsset finds an asset by its name or by the name's last segment without extension,
// ignoring case; a prefab loads as its template GameObject (or the root's component of the type asked for), an asset
// as its ScriptableObject, each built once per bundle. GetAllAssetNames and GetAllScenePaths give the names as
// written, but a bundle with scenes lists no assets (as the engine's scene bundle, whose assets are its scenes' own). While the bundle is loaded, SceneManager.LoadScene(Async) of a scene path (or its file name without
// extension) makes a scene of that name holding an instance of the scene's tree (whose refs may name the bundle's
// assets, "@Assets/Data/Setting.asset"). A bundle with "manifest" is the
// manifest bundle: LoadAsset<AssetBundleManifest>("AssetBundleManifest") gives the bundles, their hashes and direct
// dependencies. Anything that is not such JSON fails to load, as a damaged bundle does.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using UnityEngine.StandIn;

namespace UnityEngine
{
    [Serializable]
    public struct Hash128 : IComparable<Hash128>, IEquatable<Hash128>
    {
        uint m_u32_0, m_u32_1, m_u32_2, m_u32_3;

        public Hash128(uint u32_0, uint u32_1, uint u32_2, uint u32_3) { m_u32_0 = u32_0; m_u32_1 = u32_1; m_u32_2 = u32_2; m_u32_3 = u32_3; }

        public bool isValid { get { return m_u32_0 != 0 || m_u32_1 != 0 || m_u32_2 != 0 || m_u32_3 != 0; } }

        public static Hash128 Parse(string hashString)
        {
            var h = new Hash128();
            if (string.IsNullOrEmpty(hashString)) return h;
            hashString = hashString.PadRight(32, '0');
            uint P(int i) { return uint.TryParse(hashString.Substring(i * 8, 8), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out var v) ? v : 0; }
            return new Hash128(P(0), P(1), P(2), P(3));
        }

        public static Hash128 Compute(string data)
        {
            using (var md5 = System.Security.Cryptography.MD5.Create())
            {
                var b = md5.ComputeHash(System.Text.Encoding.UTF8.GetBytes(data ?? ""));
                return new Hash128(BitConverter.ToUInt32(b, 0), BitConverter.ToUInt32(b, 4), BitConverter.ToUInt32(b, 8), BitConverter.ToUInt32(b, 12));
            }
        }

        public void Append(string data) { this = Compute(ToString() + data); }

        public override string ToString() { return m_u32_0.ToString("x8") + m_u32_1.ToString("x8") + m_u32_2.ToString("x8") + m_u32_3.ToString("x8"); }
        public bool Equals(Hash128 o) { return m_u32_0 == o.m_u32_0 && m_u32_1 == o.m_u32_1 && m_u32_2 == o.m_u32_2 && m_u32_3 == o.m_u32_3; }
        public override bool Equals(object obj) { return obj is Hash128 h && Equals(h); }
        public override int GetHashCode() { return (int)(m_u32_0 ^ m_u32_1 ^ m_u32_2 ^ m_u32_3); }
        public int CompareTo(Hash128 rhs) { return string.CompareOrdinal(ToString(), rhs.ToString()); }
        public static bool operator ==(Hash128 a, Hash128 b) { return a.Equals(b); }
        public static bool operator !=(Hash128 a, Hash128 b) { return !a.Equals(b); }
    }

    public struct CachedAssetBundle
    {
        public CachedAssetBundle(string name, Hash128 hash) { this.name = name; this.hash = hash; }
        public string name { get; set; }
        public Hash128 hash { get; set; }
    }

    public struct Cache
    {
        public bool valid { get { return true; } }
        public bool ready { get { return true; } }
        public string path { get { return Path.Combine(Application.temporaryCachePath, "AssetBundles"); } }
        public long maximumAvailableStorageSpace { get; set; }
        public long spaceOccupied { get { return Caching.spaceOccupied; } }
        public int expirationDelay { get; set; }
        public bool ClearCache() { return Caching.ClearCache(); }
    }

    public sealed class Caching
    {
        /// <summary>
        /// Cached versions and their sizes are kept only in these in-memory tables, so nothing is
        /// written under the cache path and the cache is empty in each new run. In Unity,
        /// downloaded bundles persist on disk across sessions.
        /// </summary>
        static readonly Dictionary<string, List<Hash128>> s_versions = new Dictionary<string, List<Hash128>>();
        static readonly Dictionary<string, long> s_sizes = new Dictionary<string, long>();

        public static bool ready { get { return true; } }
        public static bool compressionEnabled { get; set; } = true;
        public static long maximumAvailableDiskSpace { get; set; } = long.MaxValue;
        public static long spaceFree { get { return maximumAvailableDiskSpace - spaceOccupied; } }
        public static long spaceOccupied { get { long n = 0; lock (s_versions) foreach (var v in s_sizes.Values) n += v; return n; } }
        public static int expirationDelay { get; set; } = 150 * 24 * 3600;
        public static int cacheCount { get { return 1; } }
        public static Cache defaultCache { get { return new Cache(); } }
        public static Cache currentCacheForWriting { get; set; } = new Cache();

        internal static string NameOf(string url) { return Path.GetFileName(new Uri(url, UriKind.RelativeOrAbsolute).IsAbsoluteUri ? new Uri(url).AbsolutePath : url); }

        internal static void Add(string name, Hash128 hash, long size)
        {
            lock (s_versions)
            {
                if (!s_versions.TryGetValue(name, out var list)) s_versions[name] = list = new List<Hash128>();
                if (!list.Contains(hash)) list.Add(hash);
                s_sizes[name + "/" + hash] = size;
            }
        }

        public static bool ClearCache() { lock (s_versions) { s_versions.Clear(); s_sizes.Clear(); } return true; }
        /// <summary>
        /// The expiration argument is ignored here and every cached version is removed. Unity
        /// removes only content not used within that many seconds.
        /// </summary>
        public static bool ClearCache(int expiration) { return ClearCache(); }

        public static bool ClearCachedVersion(string assetBundleName, Hash128 hash)
        {
            lock (s_versions) { s_sizes.Remove(assetBundleName + "/" + hash); return s_versions.TryGetValue(assetBundleName, out var l) && l.Remove(hash); }
        }

        public static bool ClearOtherCachedVersions(string assetBundleName, Hash128 hash)
        {
            lock (s_versions)
            {
                if (!s_versions.TryGetValue(assetBundleName, out var l)) return false;
                foreach (var h in l.ToArray()) if (h != hash) { l.Remove(h); s_sizes.Remove(assetBundleName + "/" + h); }
                return true;
            }
        }

        public static bool ClearAllCachedVersions(string assetBundleName)
        {
            lock (s_versions)
            {
                if (!s_versions.TryGetValue(assetBundleName, out var l)) return false;
                foreach (var h in l) s_sizes.Remove(assetBundleName + "/" + h);
                return s_versions.Remove(assetBundleName);
            }
        }

        public static void GetCachedVersions(string assetBundleName, List<Hash128> outCachedVersions)
        {
            outCachedVersions.Clear();
            lock (s_versions) if (s_versions.TryGetValue(assetBundleName, out var l)) outCachedVersions.AddRange(l);
        }

        public static bool IsVersionCached(string url, Hash128 hash) { return IsVersionCached(new CachedAssetBundle(NameOf(url), hash)); }

        public static bool IsVersionCached(CachedAssetBundle cachedBundle)
        {
            lock (s_versions) return s_versions.TryGetValue(cachedBundle.name, out var l) && l.Contains(cachedBundle.hash);
        }

        /// <summary>
        /// In this stub, MarkAsUsed only reports whether the version is cached and records no time
        /// of use. Unity updates the last-access time that expiration is judged by.
        /// </summary>
        public static bool MarkAsUsed(string url, Hash128 hash) { return IsVersionCached(url, hash); }
    }

    public class AssetBundleCreateRequest : AsyncOperation
    {
        internal AssetBundle m_Bundle;
        public AssetBundle assetBundle { get { return m_Bundle; } }
    }

    public class AssetBundleRequest : ResourceRequest
    {
        internal Object[] m_All = new Object[0];
        public Object[] allAssets { get { return m_All; } }
    }

    public class AssetBundleRecompressOperation : AsyncOperation
    {
        /// <summary>
        /// Recompression always reports failure in this stub. Unity's
        /// AssetBundle.RecompressAssetBundleAsync actually rewrites the bundle.
        /// </summary>
        public bool success { get { return false; } }
        public string humanReadableResult { get { return "Recompression is not available"; } }
    }

    public sealed class AssetBundleManifest : Object
    {
        internal readonly Dictionary<string, KeyValuePair<Hash128, string[]>> m_Bundles = new Dictionary<string, KeyValuePair<Hash128, string[]>>();

        class Entry
        {
            public string hash;
            public string[] dependencies = new string[0];
        }

        internal AssetBundleManifest(string json)
        {
            name = "AssetBundleManifest";
            foreach (var kv in PrefabAsset.Members(json))
            {
                var e = JsonUtility.FromJson<Entry>(kv.Value);
                m_Bundles[kv.Key] = new KeyValuePair<Hash128, string[]>(Hash128.Parse(e.hash), e.dependencies ?? new string[0]);
            }
        }

        public string[] GetAllAssetBundles() { return new List<string>(m_Bundles.Keys).ToArray(); }

        public string[] GetAllDependencies(string assetBundleName)
        {
            var all = new List<string>();
            var todo = new Queue<string>(GetDirectDependencies(assetBundleName));
            while (todo.Count > 0)
            {
                var d = todo.Dequeue();
                if (d == assetBundleName || all.Contains(d)) continue;
                all.Add(d);
                foreach (var dd in GetDirectDependencies(d)) todo.Enqueue(dd);
            }
            return all.ToArray();
        }

        public string[] GetDirectDependencies(string assetBundleName) { return m_Bundles.TryGetValue(assetBundleName ?? "", out var b) ? (string[])b.Value.Clone() : new string[0]; }
        public Hash128 GetAssetBundleHash(string assetBundleName) { return m_Bundles.TryGetValue(assetBundleName ?? "", out var b) ? b.Key : new Hash128(); }
    }

    public class AssetBundle : Object
    {
        static readonly List<AssetBundle> s_Loaded = new List<AssetBundle>();
        // the bundle's assets (name -> {"prefab"|"asset": json}) and scenes (path -> tree json) as written
        Dictionary<string, string> m_Assets = new Dictionary<string, string>();
        Dictionary<string, string> m_Scenes = new Dictionary<string, string>();
        string m_Manifest;
        readonly Dictionary<string, Object> m_Built = new Dictionary<string, Object>();

        class Header
        {
            public string name;
        }

        AssetBundle() { }

        public bool isStreamedSceneAssetBundle { get { return m_Scenes.Count > 0 && m_Assets.Count == 0; } }

        static AssetBundle Make(byte[] data, string name)
        {
            string json = null;
            try { if (data != null) json = new System.Text.UTF8Encoding(false, true).GetString(data).Trim(); }
            catch (ArgumentException) { }
            if (string.IsNullOrEmpty(json) || json[0] != '{') { Debug.LogError("Failed to decompress data for the AssetBundle '" + (string.IsNullOrEmpty(name) ? "Memory" : name) + "'."); return null; }
            var members = PrefabAsset.Members(json);
            string own = JsonUtility.FromJson<Header>(json).name;
            var b = new AssetBundle { name = string.IsNullOrEmpty(own) ? name ?? "" : own };
            if (members.TryGetValue("assets", out var assets)) b.m_Assets = PrefabAsset.Members(assets);
            if (members.TryGetValue("scenes", out var scenes)) b.m_Scenes = PrefabAsset.Members(scenes);
            members.TryGetValue("manifest", out b.m_Manifest);
            // The same bundle can be added to the loaded list more than once in this stub. Unity
            // refuses to load a bundle whose content is already loaded and returns null with an
            // error.
            lock (s_Loaded) s_Loaded.Add(b);
            return b;
        }

        /// <summary>The tree of a scene, by path or name, in a loaded bundle; null when none has it.</summary>
        internal static string SceneTree(string scene, out string sceneName)
        {
            sceneName = Path.GetFileNameWithoutExtension(scene);
            foreach (var b in GetAllLoadedAssetBundles())
                foreach (var kv in b.m_Scenes)
                    if (string.Equals(kv.Key, scene, StringComparison.OrdinalIgnoreCase) || string.Equals(Path.GetFileNameWithoutExtension(kv.Key), scene, StringComparison.OrdinalIgnoreCase))
                    {
                        sceneName = Path.GetFileNameWithoutExtension(kv.Key);
                        return kv.Value;
                    }
            return null;
        }

        static AssetBundleCreateRequest Later(AssetBundle b)
        {
            var r = new AssetBundleCreateRequest { m_Bundle = b };
            MainThread.Post(r.Complete);
            return r;
        }

        public static AssetBundle LoadFromMemory(byte[] binary) { return LoadFromMemory(binary, 0); }
        /// <summary>
        /// The crc argument is ignored here, so a mismatching CRC still loads. Unity checks a
        /// nonzero CRC against the decompressed data and fails the load on a mismatch.
        /// </summary>
        public static AssetBundle LoadFromMemory(byte[] binary, uint crc) { return Make(binary, ""); }
        public static AssetBundleCreateRequest LoadFromMemoryAsync(byte[] binary) { return Later(LoadFromMemory(binary)); }
        public static AssetBundleCreateRequest LoadFromMemoryAsync(byte[] binary, uint crc) { return Later(LoadFromMemory(binary, crc)); }

        public static AssetBundle LoadFromFile(string path) { return LoadFromFile(path, 0, 0); }
        public static AssetBundle LoadFromFile(string path, uint crc) { return LoadFromFile(path, crc, 0); }

        public static AssetBundle LoadFromFile(string path, uint crc, ulong offset)
        {
            if (!File.Exists(path)) { Debug.LogError("Unable to open archive file: " + path); return null; }
            var data = File.ReadAllBytes(path);
            if (offset > 0) data = offset < (ulong)data.Length ? new List<byte>(data).GetRange((int)offset, data.Length - (int)offset).ToArray() : new byte[0];
            return Make(data, Path.GetFileName(path));
        }

        public static AssetBundleCreateRequest LoadFromFileAsync(string path) { return Later(LoadFromFile(path)); }
        public static AssetBundleCreateRequest LoadFromFileAsync(string path, uint crc) { return Later(LoadFromFile(path, crc)); }
        public static AssetBundleCreateRequest LoadFromFileAsync(string path, uint crc, ulong offset) { return Later(LoadFromFile(path, crc, offset)); }

        public static AssetBundle LoadFromStream(Stream stream)
        {
            var ms = new MemoryStream();
            stream.CopyTo(ms);
            return Make(ms.ToArray(), "");
        }

        public static AssetBundleCreateRequest LoadFromStreamAsync(Stream stream) { return Later(LoadFromStream(stream)); }

        internal static AssetBundle FromDownload(byte[] data, string url) { return Make(data, Caching.NameOf(url)); }

        internal static void Reset()
        {
            lock (s_Loaded) s_Loaded.Clear();
            Caching.ClearCache();
        }

        public static IEnumerable<AssetBundle> GetAllLoadedAssetBundles() { lock (s_Loaded) return s_Loaded.ToArray(); }

        /// <summary>The asset called name of the type asked for in the first loaded bundle that has one; else null.</summary>
        internal static Object LoadedAsset(string name, Type type)
        {
            foreach (var b in GetAllLoadedAssetBundles())
                if (b.LoadAsset(name, type) is Object o) return o;
            return null;
        }

        public static void UnloadAllAssetBundles(bool unloadAllObjects) { foreach (var b in GetAllLoadedAssetBundles()) b.Unload(unloadAllObjects); }

        /// <summary>The written name of the asset called name (full or last segment without extension); else null.</summary>
        string Find(string name)
        {
            if (name == null) return null;
            if (m_Manifest != null && name == "AssetBundleManifest") return name;
            foreach (var key in m_Assets.Keys)
                if (string.Equals(key, name, StringComparison.OrdinalIgnoreCase)) return key;
            foreach (var key in m_Assets.Keys)
                if (string.Equals(Path.GetFileNameWithoutExtension(key), name, StringComparison.OrdinalIgnoreCase)) return key;
            return null;
        }

        Object Build(string key)
        {
            if (m_Built.TryGetValue(key, out var o) && o != null) return o;
            string where = "bundle " + name + ": " + key;
            if (key == "AssetBundleManifest" && m_Manifest != null) o = new AssetBundleManifest(m_Manifest);
            else
            {
                var m = PrefabAsset.Members(m_Assets[key]);
                if (m.TryGetValue("prefab", out var tree)) { var go = PrefabAsset.Template(tree, where); go.name = Path.GetFileNameWithoutExtension(key); o = go; }
                else if (m.TryGetValue("asset", out var fields)) o = ScriptableObjectAsset.FromJson(fields, Path.GetFileNameWithoutExtension(key), where);
            }
            m_Built[key] = o;
            return o;
        }

        static Object As(Object o, Type type)
        {
            if (o == null || type == null) return o;
            return o is GameObject go ? PrefabAsset.As(go, type) : type.IsInstanceOfType(o) ? o : null;
        }

        public bool Contains(string name) { return Find(name) != null; }
        public string[] GetAllAssetNames() { return m_Scenes.Count > 0 ? new string[0] : new List<string>(m_Assets.Keys).ToArray(); }
        public string[] GetAllScenePaths() { return new List<string>(m_Scenes.Keys).ToArray(); }

        public Object LoadAsset(string name) { return LoadAsset(name, typeof(Object)); }
        public T LoadAsset<T>(string name) where T : Object { return (T)LoadAsset(name, typeof(T)); }

        public Object LoadAsset(string name, Type type)
        {
            var key = Find(name);
            return key == null ? null : As(Build(key), type);
        }

        public Object[] LoadAllAssets() { return LoadAllAssets(typeof(Object)); }
        public T[] LoadAllAssets<T>() where T : Object { return Array.ConvertAll(LoadAllAssets(typeof(T)), o => (T)o); }

        public Object[] LoadAllAssets(Type type)
        {
            var all = new List<Object>();
            foreach (var key in GetAllAssetNames())
            {
                var o = As(Build(key), type);
                if (o != null) all.Add(o);
            }
            if (m_Manifest != null && As(Build("AssetBundleManifest"), type) is Object m) all.Add(m);
            return all.ToArray();
        }

        public Object[] LoadAssetWithSubAssets(string name) { return LoadAssetWithSubAssets(name, typeof(Object)); }
        public T[] LoadAssetWithSubAssets<T>(string name) where T : Object { return Array.ConvertAll(LoadAssetWithSubAssets(name, typeof(T)), o => (T)o); }
        /// <summary>
        /// Only the main asset is returned in this stub. Unity also returns the asset's sub-assets,
        /// such as the sprites within a texture.
        /// </summary>
        Object[] LoadAssetWithSubAssets(string name, Type type) { var o = LoadAsset(name, type); return o == null ? new Object[0] : new[] { o }; }

        static AssetBundleRequest Later(Object[] all)
        {
            var r = new AssetBundleRequest { m_All = all, m_asset = all.Length > 0 ? all[0] : null };
            MainThread.Post(r.Complete);
            return r;
        }

        Object[] One(Object o) { return o == null ? new Object[0] : new[] { o }; }

        public AssetBundleRequest LoadAssetAsync(string name) { return Later(One(LoadAsset(name))); }
        public AssetBundleRequest LoadAssetAsync<T>(string name) { return Later(One(LoadAsset(name, typeof(T)))); }
        public AssetBundleRequest LoadAssetAsync(string name, Type type) { return Later(One(LoadAsset(name, type))); }
        public AssetBundleRequest LoadAllAssetsAsync() { return Later(LoadAllAssets()); }
        public AssetBundleRequest LoadAllAssetsAsync<T>() { return Later(LoadAllAssets(typeof(T))); }
        public AssetBundleRequest LoadAllAssetsAsync(Type type) { return Later(LoadAllAssets(type)); }
        public AssetBundleRequest LoadAssetWithSubAssetsAsync(string name) { return Later(LoadAssetWithSubAssets(name, typeof(Object))); }
        public AssetBundleRequest LoadAssetWithSubAssetsAsync<T>(string name) { return Later(LoadAssetWithSubAssets(name, typeof(T))); }

        /// <summary>
        /// The unloadAllLoadedObjects flag is ignored in this stub, and the built assets and
        /// instances stay alive. Unity destroys every object loaded from the bundle when the flag
        /// is true.
        /// </summary>
        public void Unload(bool unloadAllLoadedObjects)
        {
            lock (s_Loaded) s_Loaded.Remove(this);
            m_Built.Clear();
            m_Assets.Clear();
            m_Scenes.Clear();
            m_Manifest = null;
            DestroyImmediate(this);
        }

        public AsyncOperation UnloadAsync(bool unloadAllLoadedObjects)
        {
            Unload(unloadAllLoadedObjects);
            var op = new AsyncOperation();
            MainThread.Post(op.Complete);
            return op;
        }
    }
}
