// Part of the plain engine stand-in: asset bundles and the bundle cache. The stand-in has no reader for the engine's
// bundle format: a bundle keeps its bytes and name and holds no assets or scenes.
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
        public bool success { get { return false; } }
        public string humanReadableResult { get { return "Recompression is not available"; } }
    }

    public sealed class AssetBundleManifest : Object
    {
        public string[] GetAllAssetBundles() { return new string[0]; }
        public string[] GetAllDependencies(string assetBundleName) { return new string[0]; }
        public string[] GetDirectDependencies(string assetBundleName) { return new string[0]; }
        public Hash128 GetAssetBundleHash(string assetBundleName) { return new Hash128(); }
    }

    public class AssetBundle : Object
    {
        static readonly List<AssetBundle> s_Loaded = new List<AssetBundle>();
        byte[] m_Data;

        AssetBundle() { }

        public bool isStreamedSceneAssetBundle { get { return false; } }

        static AssetBundle Make(byte[] data, string name)
        {
            if (data == null || data.Length == 0) { Debug.LogError("Failed to decompress data for the AssetBundle 'Memory'."); return null; }
            var b = new AssetBundle { m_Data = data, name = name ?? "" };
            lock (s_Loaded) s_Loaded.Add(b);
            return b;
        }

        static AssetBundleCreateRequest Later(AssetBundle b)
        {
            var r = new AssetBundleCreateRequest { m_Bundle = b };
            MainThread.Post(r.Complete);
            return r;
        }

        public static AssetBundle LoadFromMemory(byte[] binary) { return LoadFromMemory(binary, 0); }
        public static AssetBundle LoadFromMemory(byte[] binary, uint crc) { return Make(binary, ""); }
        public static AssetBundleCreateRequest LoadFromMemoryAsync(byte[] binary) { return Later(LoadFromMemory(binary)); }
        public static AssetBundleCreateRequest LoadFromMemoryAsync(byte[] binary, uint crc) { return Later(LoadFromMemory(binary, crc)); }

        public static AssetBundle LoadFromFile(string path) { return LoadFromFile(path, 0, 0); }
        public static AssetBundle LoadFromFile(string path, uint crc) { return LoadFromFile(path, crc, 0); }

        public static AssetBundle LoadFromFile(string path, uint crc, ulong offset)
        {
            if (!File.Exists(path)) { Debug.LogError("Unable to open archive file: " + path); return null; }
            return Make(File.ReadAllBytes(path), Path.GetFileName(path));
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

        public static IEnumerable<AssetBundle> GetAllLoadedAssetBundles() { lock (s_Loaded) return s_Loaded.ToArray(); }
        public static void UnloadAllAssetBundles(bool unloadAllObjects) { foreach (var b in GetAllLoadedAssetBundles()) b.Unload(unloadAllObjects); }

        public bool Contains(string name) { return false; }
        public string[] GetAllAssetNames() { return new string[0]; }
        public string[] GetAllScenePaths() { return new string[0]; }

        public Object LoadAsset(string name) { return null; }
        public T LoadAsset<T>(string name) where T : Object { return null; }
        public Object LoadAsset(string name, Type type) { return null; }
        public Object[] LoadAllAssets() { return new Object[0]; }
        public T[] LoadAllAssets<T>() where T : Object { return new T[0]; }
        public Object[] LoadAllAssets(Type type) { return new Object[0]; }
        public Object[] LoadAssetWithSubAssets(string name) { return new Object[0]; }
        public T[] LoadAssetWithSubAssets<T>(string name) where T : Object { return new T[0]; }

        static AssetBundleRequest None()
        {
            var r = new AssetBundleRequest();
            MainThread.Post(r.Complete);
            return r;
        }

        public AssetBundleRequest LoadAssetAsync(string name) { return None(); }
        public AssetBundleRequest LoadAssetAsync<T>(string name) { return None(); }
        public AssetBundleRequest LoadAssetAsync(string name, Type type) { return None(); }
        public AssetBundleRequest LoadAllAssetsAsync() { return None(); }
        public AssetBundleRequest LoadAllAssetsAsync<T>() { return None(); }
        public AssetBundleRequest LoadAllAssetsAsync(Type type) { return None(); }
        public AssetBundleRequest LoadAssetWithSubAssetsAsync(string name) { return None(); }
        public AssetBundleRequest LoadAssetWithSubAssetsAsync<T>(string name) { return None(); }

        public void Unload(bool unloadAllLoadedObjects)
        {
            lock (s_Loaded) s_Loaded.Remove(this);
            m_Data = null;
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
