// Part of the plain engine stand-in: UnityWebRequest doing real HTTP (HttpWebRequest on a worker thread; the result is
// handed back on the frame loop, as the engine does on its main thread). Cookies are kept per app, as the engine does.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using UnityEngine.StandIn;

namespace UnityEngine.Networking
{
    public class UnityWebRequestAsyncOperation : AsyncOperation
    {
        public UnityWebRequest webRequest { get; internal set; }
    }

    public class UnityWebRequest : IDisposable
    {
        public enum Result { InProgress = 0, Success = 1, ConnectionError = 2, ProtocolError = 3, DataProcessingError = 4 }

        public const string kHttpVerbGET = "GET";
        public const string kHttpVerbHEAD = "HEAD";
        public const string kHttpVerbPOST = "POST";
        public const string kHttpVerbPUT = "PUT";
        public const string kHttpVerbCREATE = "CREATE";
        public const string kHttpVerbDELETE = "DELETE";

        readonly Dictionary<string, string> m_requestHeaders = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        Dictionary<string, string> m_responseHeaders;
        UnityWebRequestAsyncOperation m_operation;
        volatile HttpWebRequest m_http;
        volatile bool m_aborted;
        long m_downloadedBytes, m_expectedBytes = -1, m_uploadedBytes;
        bool m_sent, m_disposed;

        public UnityWebRequest() { method = kHttpVerbGET; }
        public UnityWebRequest(string url) : this() { this.url = url; }
        public UnityWebRequest(Uri uri) : this() { this.uri = uri; }
        public UnityWebRequest(string url, string method) { this.url = url; this.method = method; }
        public UnityWebRequest(Uri uri, string method) { this.uri = uri; this.method = method; }

        public UnityWebRequest(string url, string method, DownloadHandler downloadHandler, UploadHandler uploadHandler)
        {
            this.url = url; this.method = method; this.downloadHandler = downloadHandler; this.uploadHandler = uploadHandler;
        }

        public UnityWebRequest(Uri uri, string method, DownloadHandler downloadHandler, UploadHandler uploadHandler)
            : this(uri.AbsoluteUri, method, downloadHandler, uploadHandler) { }

        /// <summary>
        /// url, method and the handler properties can still be set after SendWebRequest in this
        /// stub. Unity throws InvalidOperationException once the request has been sent.
        /// </summary>
        public string url { get; set; }
        public Uri uri { get { return new Uri(url); } set { url = value.AbsoluteUri; } }
        public string method { get; set; }
        public DownloadHandler downloadHandler { get; set; }
        public UploadHandler uploadHandler { get; set; }
        public CertificateHandler certificateHandler { get; set; }
        public bool disposeDownloadHandlerOnDispose { get; set; } = true;
        public bool disposeUploadHandlerOnDispose { get; set; } = true;
        public bool disposeCertificateHandlerOnDispose { get; set; } = true;
        public int timeout { get; set; }
        public int redirectLimit { get; set; } = 32;
        /// <summary>
        /// chunkedTransfer and useHttpContinue are stored but never read. Run always sets a fixed
        /// ContentLength and turns Expect100Continue off. Unity uses these to choose chunked
        /// encoding and whether to send an Expect: 100-continue header, which it does by default.
        /// </summary>
        public bool chunkedTransfer { get; set; }
        public bool useHttpContinue { get; set; } = true;

        public long responseCode { get; private set; }
        public Result result { get; private set; } = Result.InProgress;
        public string error { get; private set; }
        public bool isDone { get; private set; }
        public bool isNetworkError { get { return result == Result.ConnectionError; } }
        public bool isHttpError { get { return result == Result.ProtocolError; } }
        public bool isModifiable { get { return !m_sent; } }
        public ulong downloadedBytes { get { return (ulong)Math.Max(0, Interlocked.Read(ref m_downloadedBytes)); } }
        public ulong uploadedBytes { get { return (ulong)Math.Max(0, Interlocked.Read(ref m_uploadedBytes)); } }

        public float downloadProgress
        {
            get
            {
                if (isDone) return 1f;
                if (!m_sent) return -1f;
                long total = Interlocked.Read(ref m_expectedBytes);
                return total > 0 ? Math.Min(1f, (float)Interlocked.Read(ref m_downloadedBytes) / total) : 0f;
            }
        }

        public float uploadProgress
        {
            get
            {
                if (isDone) return 1f;
                if (!m_sent) return -1f;
                var data = uploadHandler?.data;
                return data == null || data.Length == 0 ? 1f : Math.Min(1f, (float)Interlocked.Read(ref m_uploadedBytes) / data.Length);
            }
        }

        // ---- factories ----

        public static UnityWebRequest Get(string uri) { return new UnityWebRequest(uri, kHttpVerbGET, new DownloadHandlerBuffer(), null); }
        public static UnityWebRequest Get(Uri uri) { return Get(uri.AbsoluteUri); }
        public static UnityWebRequest Delete(string uri) { return new UnityWebRequest(uri, kHttpVerbDELETE); }
        public static UnityWebRequest Delete(Uri uri) { return Delete(uri.AbsoluteUri); }
        public static UnityWebRequest Head(string uri) { return new UnityWebRequest(uri, kHttpVerbHEAD); }
        public static UnityWebRequest Head(Uri uri) { return Head(uri.AbsoluteUri); }

        public static UnityWebRequest Put(string uri, byte[] bodyData)
        {
            return new UnityWebRequest(uri, kHttpVerbPUT, new DownloadHandlerBuffer(), new UploadHandlerRaw(bodyData));
        }

        public static UnityWebRequest Put(string uri, string bodyData) { return Put(uri, Encoding.UTF8.GetBytes(bodyData ?? "")); }
        public static UnityWebRequest Put(Uri uri, byte[] bodyData) { return Put(uri.AbsoluteUri, bodyData); }
        public static UnityWebRequest Put(Uri uri, string bodyData) { return Put(uri.AbsoluteUri, bodyData); }

        // the engine sends a string body URL-encoded, as a form
        public static UnityWebRequest Post(string uri, string postData)
        {
            var r = new UnityWebRequest(uri, kHttpVerbPOST, new DownloadHandlerBuffer(), null);
            if (!string.IsNullOrEmpty(postData))
                r.uploadHandler = new UploadHandlerRaw(Encoding.UTF8.GetBytes(WWWForm.UrlEncode(postData, false))) { contentType = "application/x-www-form-urlencoded" };
            return r;
        }

        public static UnityWebRequest Post(Uri uri, string postData) { return Post(uri.AbsoluteUri, postData); }

        public static UnityWebRequest Post(string uri, WWWForm formData)
        {
            var r = new UnityWebRequest(uri, kHttpVerbPOST, new DownloadHandlerBuffer(), null);
            if (formData != null)
            {
                var data = formData.data;
                if (data.Length > 0)
                {
                    r.uploadHandler = new UploadHandlerRaw(data);
                    foreach (var h in formData.headers) r.SetRequestHeader(h.Key, h.Value);
                }
            }
            return r;
        }

        public static UnityWebRequest Post(Uri uri, WWWForm formData) { return Post(uri.AbsoluteUri, formData); }

        public static UnityWebRequest Post(string uri, Dictionary<string, string> formFields)
        {
            var form = new WWWForm();
            if (formFields != null) foreach (var kv in formFields) form.AddField(kv.Key, kv.Value);
            return Post(uri, form);
        }

        // ---- headers ----

        public void SetRequestHeader(string name, string value)
        {
            if (string.IsNullOrEmpty(name)) throw new ArgumentException("Cannot set a Request Header with a null or empty name");
            if (value == null) throw new ArgumentException("Cannot set a Request header with a null");
            m_requestHeaders[name] = value;
        }

        public string GetRequestHeader(string name) { return m_requestHeaders.TryGetValue(name, out var v) ? v : ""; }

        public string GetResponseHeader(string name)
        {
            return m_responseHeaders != null && m_responseHeaders.TryGetValue(name, out var v) ? v : null;
        }

        public Dictionary<string, string> GetResponseHeaders() { return m_responseHeaders; }

        // ---- sending ----

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            if (m_sent) throw new InvalidOperationException("UnityWebRequest has already been sent; cannot begin sending the request again");
            m_sent = true;
            m_operation = new UnityWebRequestAsyncOperation { webRequest = this };
            var t = new Thread(Run) { IsBackground = true, Name = "UnityWebRequest" };
            t.Start();
            return m_operation;
        }

        [Obsolete("Use SendWebRequest.  It returns a UnityWebRequestAsyncOperation which contains a reference to the WebRequest object.")]
        public AsyncOperation Send() { return SendWebRequest(); }

        public void Abort()
        {
            if (isDone) return;
            m_aborted = true;
            try { m_http?.Abort(); } catch (Exception) { }
            if (!m_sent) Finish(0, null, null, Result.ConnectionError, "Request aborted");
        }

        public void Dispose()
        {
            if (m_disposed) return;
            m_disposed = true;
            if (!isDone) Abort();
            if (disposeDownloadHandlerOnDispose) downloadHandler?.Dispose();
            if (disposeUploadHandlerOnDispose) uploadHandler?.Dispose();
            if (disposeCertificateHandlerOnDispose) certificateHandler?.Dispose();
        }

        static readonly byte[] s_empty = new byte[0];

        void Run()
        {
            long code = 0;
            Dictionary<string, string> headers = null;
            byte[] body = null;
            try
            {
                if (string.IsNullOrEmpty(url)) throw new InvalidOperationException("URL is empty");
                var u = new Uri(url);
                if (u.Scheme == "file")
                {
                    // "file:///" + an absolute path, as the engine takes it (Mono reads what follows its fourth slash as a host)
                    body = File.ReadAllBytes(u.Host != "" ? "/" + Uri.UnescapeDataString(url.Substring(5).TrimStart('/')) : u.LocalPath);
                    Interlocked.Exchange(ref m_downloadedBytes, body.Length);
                    Post(200, new Dictionary<string, string>(), body, Result.Success, null);
                    return;
                }
                var http = (HttpWebRequest)WebRequest.Create(u);
                m_http = http;
                if (m_aborted) throw new WebException("Request aborted", WebExceptionStatus.RequestCanceled);
                http.Method = method ?? kHttpVerbGET;
                http.AllowAutoRedirect = redirectLimit > 0;
                if (redirectLimit > 0) http.MaximumAutomaticRedirections = redirectLimit;
                http.Timeout = timeout > 0 ? timeout * 1000 : Timeout.Infinite;
                http.ReadWriteTimeout = timeout > 0 ? timeout * 1000 : Timeout.Infinite;
                http.ServicePoint.Expect100Continue = false;
                http.CookieContainer = s_cookies;
                if (certificateHandler != null)
                    http.ServerCertificateValidationCallback = (s, cert, chain, errors) => cert != null && certificateHandler.ValidateCertificate(cert.GetRawCertData());
                var up = uploadHandler?.data;
                string contentType = null;
                foreach (var h in m_requestHeaders) SetHeader(http, h.Key, h.Value, ref contentType);
                if (up != null)
                {
                    http.ContentType = contentType ?? uploadHandler.contentType ?? "application/octet-stream";
                    http.ContentLength = up.Length;
                    using (var s = http.GetRequestStream())
                    {
                        for (int off = 0; off < up.Length; off += 65536)
                        {
                            int n = Math.Min(65536, up.Length - off);
                            s.Write(up, off, n);
                            Interlocked.Add(ref m_uploadedBytes, n);
                        }
                    }
                }
                else
                {
                    if (contentType != null) http.ContentType = contentType;
                    if (http.Method == kHttpVerbPOST || http.Method == kHttpVerbPUT) http.ContentLength = 0;
                }

                HttpWebResponse response;
                string description;
                try { response = (HttpWebResponse)http.GetResponse(); }
                catch (WebException we) when (we.Response is HttpWebResponse r) { response = r; }
                using (response)
                {
                    code = (long)response.StatusCode;
                    description = response.StatusDescription;
                    headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                    foreach (string k in response.Headers.AllKeys) headers[k] = response.Headers[k];
                    Interlocked.Exchange(ref m_expectedBytes, response.ContentLength);
                    body = http.Method == kHttpVerbHEAD ? s_empty : ReadAll(response.GetResponseStream());
                }
                if (code >= 400) Post(code, headers, body, Result.ProtocolError, "HTTP/1.1 " + code + " " + StatusText(code, description));
                else Post(code, headers, body, Result.Success, null);
            }
            catch (Exception e)
            {
                Post(code, headers, null, Result.ConnectionError, ConnectionErrorText(e));
            }
        }

        static string StatusText(long code, string description)
        {
            return string.IsNullOrEmpty(description) ? ((HttpStatusCode)code).ToString() : description;
        }

        string ConnectionErrorText(Exception e)
        {
            if (m_aborted) return "Request aborted";
            if (e is WebException we)
            {
                switch (we.Status)
                {
                    case WebExceptionStatus.NameResolutionFailure: return "Cannot resolve destination host";
                    case WebExceptionStatus.ConnectFailure: return "Cannot connect to destination host";
                    case WebExceptionStatus.Timeout: return "Request timeout";
                    case WebExceptionStatus.TrustFailure:
                    case WebExceptionStatus.SecureChannelFailure: return "Unable to complete SSL connection";
                    case WebExceptionStatus.RequestCanceled: return "Request aborted";
                }
            }
            if (e is UriFormatException || e is NotSupportedException) return "Malformed URL";
            return e.Message;
        }

        static void SetHeader(HttpWebRequest http, string name, string value, ref string contentType)
        {
            switch (name.ToLowerInvariant())
            {
                case "content-type": contentType = value; break;
                case "user-agent": http.UserAgent = value; break;
                case "accept": http.Accept = value; break;
                case "referer": http.Referer = value; break;
                case "connection": if (value.Equals("keep-alive", StringComparison.OrdinalIgnoreCase)) http.KeepAlive = true; else if (value.Equals("close", StringComparison.OrdinalIgnoreCase)) http.KeepAlive = false; else http.Connection = value; break;
                case "host": http.Host = value; break;
                case "content-length": break;
                case "expect": break;
                case "transfer-encoding": break;
                case "if-modified-since": http.IfModifiedSince = DateTime.Parse(value, System.Globalization.CultureInfo.InvariantCulture); break;
                case "date": http.Date = DateTime.Parse(value, System.Globalization.CultureInfo.InvariantCulture); break;
                default: http.Headers[name] = value; break;
            }
        }

        byte[] ReadAll(Stream s)
        {
            var ms = new MemoryStream();
            var buf = new byte[65536];
            int n;
            while ((n = s.Read(buf, 0, buf.Length)) > 0)
            {
                if (m_aborted) throw new WebException("Request aborted", WebExceptionStatus.RequestCanceled);
                ms.Write(buf, 0, n);
                Interlocked.Add(ref m_downloadedBytes, n);
                downloadHandler?.ReceiveProgress(ms.Length, Interlocked.Read(ref m_expectedBytes));
            }
            return ms.ToArray();
        }

        void Post(long code, Dictionary<string, string> headers, byte[] body, Result r, string err)
        {
            MainThread.Post(() => Finish(code, headers, body, r, err));
        }

        void Finish(long code, Dictionary<string, string> headers, byte[] body, Result r, string err)
        {
            if (isDone) return;
            responseCode = code;
            m_responseHeaders = headers;
            if (downloadHandler != null && body != null && r != Result.ConnectionError)
            {
                string derr = downloadHandler.Receive(body, headers);
                if (derr != null && r == Result.Success) { r = Result.DataProcessingError; err = derr; }
            }
            else if (downloadHandler != null && r == Result.ConnectionError) downloadHandler.Abort();
            result = r;
            error = err;
            isDone = true;
            m_operation?.Complete();
        }

        // ---- escaping ----

        public static string EscapeURL(string s) { return EscapeURL(s, Encoding.UTF8); }

        public static string EscapeURL(string s, Encoding e)
        {
            if (s == null) return null;
            if (s.Length == 0) return "";
            return WWWForm.UrlEncode(s, e, true);
        }

        public static string UnEscapeURL(string s) { return UnEscapeURL(s, Encoding.UTF8); }

        public static string UnEscapeURL(string s, Encoding e)
        {
            if (s == null) return null;
            if (s.IndexOf('%') < 0 && s.IndexOf('+') < 0) return s;
            var bytes = new List<byte>();
            for (int i = 0; i < s.Length; i++)
            {
                char c = s[i];
                if (c == '+') bytes.Add((byte)' ');
                else if (c == '%' && i + 2 < s.Length && IsHex(s[i + 1]) && IsHex(s[i + 2]))
                {
                    bytes.Add((byte)Convert.ToInt32(s.Substring(i + 1, 2), 16));
                    i += 2;
                }
                else bytes.AddRange(e.GetBytes(c.ToString()));
            }
            return e.GetString(bytes.ToArray());
        }

        static bool IsHex(char c) { return (c >= '0' && c <= '9') || (c >= 'a' && c <= 'f') || (c >= 'A' && c <= 'F'); }

        public static byte[] SerializeSimpleForm(Dictionary<string, string> formFields)
        {
            var form = new WWWForm();
            foreach (var kv in formFields) form.AddField(kv.Key, kv.Value);
            return form.data;
        }

        static CookieContainer s_cookies = new CookieContainer();

        public static void ClearCookieCache() { s_cookies = new CookieContainer(); }

        public static void ClearCookieCache(Uri uri)
        {
            if (uri == null) ClearCookieCache();
            else foreach (Cookie c in s_cookies.GetCookies(uri)) c.Expired = true;
        }
    }

    public class CertificateHandler : IDisposable
    {
        protected internal virtual bool ValidateCertificate(byte[] certificateData) { return false; }
        public void Dispose() { }
    }
}
