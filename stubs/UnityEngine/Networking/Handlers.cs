// Part of the plain engine stand-in: download and upload handlers of UnityWebRequest.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace UnityEngine.Networking
{
    public class DownloadHandler : IDisposable
    {
        internal byte[] m_data;
        internal bool m_isDone;
        internal string m_error;

        public bool isDone { get { return m_isDone; } }
        public string error { get { return m_error; } }
        public byte[] data { get { return GetData(); } }
        public string text { get { return GetText(); } }

        protected virtual byte[] GetData() { return m_data; }

        protected virtual string GetText()
        {
            var d = GetData();
            if (d == null) return null;
            return TextEncoding.GetString(d, 0, d.Length);
        }

        internal Encoding TextEncoding { get; set; } = Encoding.UTF8;

        // called on the frame loop with the whole body; returns an error text when the body can't be taken
        internal virtual string Receive(byte[] body, Dictionary<string, string> headers)
        {
            if (headers != null && headers.TryGetValue("Content-Type", out var ct))
            {
                int i = ct.IndexOf("charset=", StringComparison.OrdinalIgnoreCase);
                if (i >= 0)
                {
                    try { TextEncoding = Encoding.GetEncoding(ct.Substring(i + 8).Trim().Trim('"', ';')); }
                    catch (ArgumentException) { }
                }
            }
            m_data = body;
            ReceiveContentLengthHeader((ulong)body.Length);
            // The whole body arrives as one chunk, so ReceiveData runs at most once, while Unity
            // may call it several times as data streams in.
            if (body.Length > 0) ReceiveData(body, body.Length);
            m_isDone = true;
            CompleteContent();
            return m_error;
        }

        internal virtual void ReceiveProgress(long received, long total) { }
        internal virtual void Abort() { m_isDone = true; }

        protected virtual bool ReceiveData(byte[] data, int dataLength) { return true; }
        protected virtual void ReceiveContentLengthHeader(ulong contentLength) { }
        protected virtual void CompleteContent() { }
        protected virtual float GetProgress() { return 0f; }

        public virtual void Dispose() { }

        protected static T GetCheckedDownloader<T>(UnityWebRequest www) where T : DownloadHandler
        {
            if (www == null) throw new NullReferenceException("Cannot get content from a null UnityWebRequest object");
            if (!www.isDone) throw new InvalidOperationException("Cannot get content from an unfinished UnityWebRequest object");
            if (www.result == UnityWebRequest.Result.ConnectionError) throw new InvalidOperationException(www.error);
            return (T)www.downloadHandler;
        }
    }

    public sealed class DownloadHandlerBuffer : DownloadHandler
    {
        public DownloadHandlerBuffer() { }

        public static string GetContent(UnityWebRequest www) { return GetCheckedDownloader<DownloadHandlerBuffer>(www).text; }
    }

    public sealed class DownloadHandlerFile : DownloadHandler
    {
        readonly string m_path;
        readonly bool m_append;

        public DownloadHandlerFile(string path) { m_path = path; }
        public DownloadHandlerFile(string path, bool append) { m_path = path; m_append = append; }

        public bool removeFileOnAbort { get; set; }

        internal override string Receive(byte[] body, Dictionary<string, string> headers)
        {
            try
            {
                var dir = Path.GetDirectoryName(Path.GetFullPath(m_path));
                if (!string.IsNullOrEmpty(dir)) Directory.CreateDirectory(dir);
                using (var f = new FileStream(m_path, m_append ? FileMode.Append : FileMode.Create, FileAccess.Write))
                    f.Write(body, 0, body.Length);
            }
            catch (Exception e) { m_error = e.Message; }
            m_isDone = true;
            return m_error;
        }

        internal override void Abort()
        {
            base.Abort();
            if (removeFileOnAbort && File.Exists(m_path)) File.Delete(m_path);
        }

        protected override byte[] GetData() { throw new NotSupportedException("Raw data access is not supported"); }
        protected override string GetText() { throw new NotSupportedException("String access is not supported"); }
    }

    public class UploadHandler : IDisposable
    {
        internal byte[] m_data;
        string m_contentType;

        public byte[] data { get { return m_data; } }
        public string contentType { get { return m_contentType; } set { m_contentType = value; } }
        /// <summary>
        /// Always 0 in this stub, while Unity reports real upload progress.
        /// </summary>
        public float progress { get { return 0f; } }

        public virtual void Dispose() { }
    }

    public sealed class UploadHandlerRaw : UploadHandler
    {
        public UploadHandlerRaw(byte[] data) { m_data = data ?? new byte[0]; }
    }

    public sealed class UploadHandlerFile : UploadHandler
    {
        /// <summary>
        /// The whole file is read when the handler is built, so a missing file throws here rather
        /// than when the request is sent, as it does in Unity.
        /// </summary>
        public UploadHandlerFile(string filePath) { m_data = File.ReadAllBytes(filePath); contentType = "application/octet-stream"; }
    }
}
