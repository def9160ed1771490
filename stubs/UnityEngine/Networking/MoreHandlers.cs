// Part of the plain engine stand-in: texture and asset-bundle downloads (UnityWebRequestTexture,
// UnityWebRequestAssetBundle and their download handlers) and the older WWW class, built on UnityWebRequest.
using System;
using System.Collections.Generic;
using System.Text;

namespace UnityEngine.Networking
{
    public sealed class DownloadHandlerTexture : DownloadHandler
    {
        readonly bool m_Readable;
        Texture2D m_Texture;

        public DownloadHandlerTexture() : this(true) { }
        public DownloadHandlerTexture(bool readable) { m_Readable = readable; }

        public Texture2D texture
        {
            get
            {
                if (m_Texture == null && m_data != null)
                {
                    m_Texture = new Texture2D(2, 2);
                    m_Texture.LoadImage(m_data, !m_Readable);
                }
                return m_Texture;
            }
        }

        public static Texture2D GetContent(UnityWebRequest www) { return GetCheckedDownloader<DownloadHandlerTexture>(www).texture; }
    }

    public sealed class DownloadHandlerAssetBundle : DownloadHandler
    {
        readonly string m_Url;
        readonly Hash128 m_Hash;
        readonly bool m_Cache;
        AssetBundle m_Bundle;

        /// <summary>
        /// Every constructor here drops crc, so no CRC check is ever made. In Unity a non-zero CRC
        /// is checked against the downloaded bundle, and a mismatch makes loading fail.
        /// </summary>
        public DownloadHandlerAssetBundle(string url, uint crc) { m_Url = url; }
        public DownloadHandlerAssetBundle(string url, uint version, uint crc) : this(url, new Hash128(0, 0, 0, version), crc) { }
        public DownloadHandlerAssetBundle(string url, Hash128 hash, uint crc) { m_Url = url; m_Hash = hash; m_Cache = true; }
        /// <summary>
        /// The name argument is ignored, and the cache entry is always named from the URL. In
        /// Unity, name replaces the filename part of the URL in the cache.
        /// </summary>
        public DownloadHandlerAssetBundle(string url, string name, Hash128 hash, uint crc) : this(url, hash, crc) { }
        public DownloadHandlerAssetBundle(string url, CachedAssetBundle cachedBundle, uint crc) : this(url, cachedBundle.hash, crc) { }

        public bool autoLoadAssetBundle { get; set; } = true;
        public bool isDownloadComplete { get { return m_isDone; } }

        internal override string Receive(byte[] body, Dictionary<string, string> headers)
        {
            m_data = body;
            m_isDone = true;
            if (m_Cache) Caching.Add(Caching.NameOf(m_Url), m_Hash, body.Length);
            if (autoLoadAssetBundle) m_Bundle = AssetBundle.FromDownload(body, m_Url);
            return m_Bundle == null && autoLoadAssetBundle ? "Failed to decompress data for the AssetBundle" : null;
        }

        public AssetBundle assetBundle
        {
            get
            {
                if (m_Bundle == null && m_data != null) m_Bundle = AssetBundle.FromDownload(m_data, m_Url);
                return m_Bundle;
            }
        }

        protected override byte[] GetData() { throw new NotSupportedException("Raw data access is not supported for asset bundles"); }
        protected override string GetText() { throw new NotSupportedException("String access is not supported for asset bundles"); }

        public static AssetBundle GetContent(UnityWebRequest www) { return GetCheckedDownloader<DownloadHandlerAssetBundle>(www).assetBundle; }
    }

    public static class UnityWebRequestTexture
    {
        public static UnityWebRequest GetTexture(string uri) { return GetTexture(uri, false); }
        public static UnityWebRequest GetTexture(Uri uri) { return GetTexture(uri.AbsoluteUri, false); }
        public static UnityWebRequest GetTexture(Uri uri, bool nonReadable) { return GetTexture(uri.AbsoluteUri, nonReadable); }
        public static UnityWebRequest GetTexture(string uri, bool nonReadable) { return new UnityWebRequest(uri, UnityWebRequest.kHttpVerbGET, new DownloadHandlerTexture(!nonReadable), null); }
    }

    public static class UnityWebRequestAssetBundle
    {
        public static UnityWebRequest GetAssetBundle(string uri) { return GetAssetBundle(uri, 0u); }
        public static UnityWebRequest GetAssetBundle(Uri uri) { return GetAssetBundle(uri.AbsoluteUri, 0u); }
        public static UnityWebRequest GetAssetBundle(string uri, uint crc) { return new UnityWebRequest(uri, UnityWebRequest.kHttpVerbGET, new DownloadHandlerAssetBundle(uri, crc), null); }
        public static UnityWebRequest GetAssetBundle(Uri uri, uint crc) { return GetAssetBundle(uri.AbsoluteUri, crc); }
        public static UnityWebRequest GetAssetBundle(string uri, uint version, uint crc) { return new UnityWebRequest(uri, UnityWebRequest.kHttpVerbGET, new DownloadHandlerAssetBundle(uri, version, crc), null); }
        public static UnityWebRequest GetAssetBundle(string uri, Hash128 hash, uint crc = 0) { return new UnityWebRequest(uri, UnityWebRequest.kHttpVerbGET, new DownloadHandlerAssetBundle(uri, hash, crc), null); }
        public static UnityWebRequest GetAssetBundle(Uri uri, Hash128 hash, uint crc = 0) { return GetAssetBundle(uri.AbsoluteUri, hash, crc); }
        public static UnityWebRequest GetAssetBundle(string uri, CachedAssetBundle cachedAssetBundle, uint crc = 0) { return new UnityWebRequest(uri, UnityWebRequest.kHttpVerbGET, new DownloadHandlerAssetBundle(uri, cachedAssetBundle, crc), null); }
    }
}

namespace UnityEngine
{
    using UnityEngine.Networking;

    [Obsolete("Use UnityWebRequest, a fully featured replacement which is more efficient and has additional features")]
    public class WWW : CustomYieldInstruction, IDisposable
    {
        readonly UnityWebRequest m_Request;

        public WWW(string url) : this(url, (byte[])null, null) { }

        public WWW(string url, WWWForm form)
        {
            m_Request = UnityWebRequest.Post(url, form);
            m_Request.SendWebRequest();
        }

        public WWW(string url, byte[] postData) : this(url, postData, null) { }

        public WWW(string url, byte[] postData, Dictionary<string, string> headers)
        {
            m_Request = new UnityWebRequest(url, postData == null ? UnityWebRequest.kHttpVerbGET : UnityWebRequest.kHttpVerbPOST, new DownloadHandlerBuffer(), postData == null ? null : new UploadHandlerRaw(postData));
            if (headers != null) foreach (var h in headers) m_Request.SetRequestHeader(h.Key, h.Value);
            m_Request.SendWebRequest();
        }

        WWW(string url, Hash128 hash, uint crc)
        {
            m_Request = UnityWebRequestAssetBundle.GetAssetBundle(url, hash, crc);
            m_Request.SendWebRequest();
        }

        public static WWW LoadFromCacheOrDownload(string url, int version) { return new WWW(url, new Hash128(0, 0, 0, (uint)version), 0); }
        public static WWW LoadFromCacheOrDownload(string url, int version, uint crc) { return new WWW(url, new Hash128(0, 0, 0, (uint)version), crc); }
        public static WWW LoadFromCacheOrDownload(string url, Hash128 hash, uint crc = 0) { return new WWW(url, hash, crc); }

        public static string EscapeURL(string s) { return UnityWebRequest.EscapeURL(s); }
        public static string EscapeURL(string s, Encoding e) { return UnityWebRequest.EscapeURL(s, e); }
        public static string UnEscapeURL(string s) { return UnityWebRequest.UnEscapeURL(s); }
        public static string UnEscapeURL(string s, Encoding e) { return UnityWebRequest.UnEscapeURL(s, e); }

        public override bool keepWaiting { get { return !m_Request.isDone; } }
        public bool isDone { get { return m_Request.isDone; } }
        public float progress { get { float p = m_Request.downloadProgress; return p < 0f ? 0f : p; } }
        public float uploadProgress { get { float p = m_Request.uploadProgress; return p < 0f ? 0f : p; } }
        public int bytesDownloaded { get { return (int)m_Request.downloadedBytes; } }
        public string url { get { return m_Request.url; } }
        public string error { get { return !m_Request.isDone || m_Request.result == UnityWebRequest.Result.Success ? null : m_Request.error; } }
        public Dictionary<string, string> responseHeaders { get { return m_Request.GetResponseHeaders() ?? new Dictionary<string, string>(); } }
        public int threadPriority { get; set; }

        byte[] Data { get { return m_Request.isDone && !(m_Request.downloadHandler is DownloadHandlerAssetBundle) ? m_Request.downloadHandler?.data : null; } }
        public byte[] bytes { get { return Data ?? new byte[0]; } }
        public string text { get { var d = Data; return d == null ? "" : Encoding.UTF8.GetString(d); } }
        public Texture2D texture { get { return MakeTexture(true); } }
        public Texture2D textureNonReadable { get { return MakeTexture(false); } }
        public AssetBundle assetBundle { get { return m_Request.downloadHandler is DownloadHandlerAssetBundle h && m_Request.isDone ? h.assetBundle : null; } }

        Texture2D MakeTexture(bool readable)
        {
            var t = new Texture2D(2, 2);
            var d = Data;
            if (d != null) t.LoadImage(d, !readable);
            return t;
        }

        public void LoadImageIntoTexture(Texture2D texture) { var d = Data; if (d != null) texture.LoadImage(d); }
        public void Dispose() { m_Request.Dispose(); }
    }
}
