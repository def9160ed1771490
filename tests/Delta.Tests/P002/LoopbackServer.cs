using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace Delta.Tests.P002
{
    /// <summary>A request as the loopback server received it.</summary>
    sealed class ReceivedRequest
    {
        public string Method;
        public string Path;
        public string Query;
        public string ContentType;
        public WebHeaderCollection Headers;
        public byte[] Body;

        public string BodyText => Encoding.UTF8.GetString(Body);

        /// <summary>Fields of an application/x-www-form-urlencoded body.</summary>
        public Dictionary<string, string> Form => ParseQuery(BodyText);

        /// <summary>
        /// Splits on '&amp;', dropping empty pieces, and splits each piece on its first '=' only,
        /// so "?a=1&amp;b=x%3Dy&amp;c" gives a=1, b=x=y and c empty; a repeated name keeps its last
        /// value.
        /// </summary>
        public static Dictionary<string, string> ParseQuery(string text)
        {
            var result = new Dictionary<string, string>();
            foreach (var pair in text.TrimStart('?').Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
            {
                var parts = pair.Split(new[] { '=' }, 2);
                result[Unescape(parts[0])] = parts.Length > 1 ? Unescape(parts[1]) : "";
            }
            return result;
        }

        /// <summary>
        /// '+' becomes a space before percent-decoding, so "a+b" reads as "a b" while "%2B" stays a
        /// plus.
        /// </summary>
        static string Unescape(string s) => Uri.UnescapeDataString(s.Replace('+', ' '));
    }

    /// <summary>HttpListener on 127.0.0.1 and a free port, answering through the test's handler.</summary>
    sealed class LoopbackServer : IDisposable
    {
        readonly HttpListener _listener = new HttpListener();
        readonly Func<ReceivedRequest, HttpListenerResponse, string> _handle;

        public string Url { get; }
        public ConcurrentQueue<ReceivedRequest> Requests { get; } = new ConcurrentQueue<ReceivedRequest>();

        /// <param name="handle">Sets status and headers and returns the body to send (null: none).</param>
        public LoopbackServer(Func<ReceivedRequest, HttpListenerResponse, string> handle)
        {
            _handle = handle;
            // Port 0 lets the OS pick a free port; the probe is stopped so HttpListener can bind
            // to that port.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint) probe.LocalEndpoint).Port;
            probe.Stop();
            Url = $"http://127.0.0.1:{port}";
            // HttpListener prefixes must end with '/'.
            _listener.Prefixes.Add(Url + "/");
            _listener.Start();
            _listener.BeginGetContext(OnContext, null);
        }

        void OnContext(IAsyncResult result)
        {
            HttpListenerContext context;
            // EndGetContext throws once the listener is closed, which ends the accept loop.
            try { context = _listener.EndGetContext(result); }
            catch (Exception) { return; }
            // Re-armed before handling, so the next request can be accepted while this one runs.
            _listener.BeginGetContext(OnContext, null);

            var body = new MemoryStream();
            context.Request.InputStream.CopyTo(body);
            var request = new ReceivedRequest
            {
                Method = context.Request.HttpMethod,
                Path = context.Request.Url.AbsolutePath,
                Query = context.Request.Url.Query,
                ContentType = context.Request.ContentType,
                Headers = (WebHeaderCollection) context.Request.Headers,
                Body = body.ToArray(),
            };
            // Recorded before the handler runs, so the request is queued even when the handler
            // throws.
            Requests.Enqueue(request);
            try
            {
                var text = _handle(request, context.Response);
                if (text != null)
                {
                    var bytes = Encoding.UTF8.GetBytes(text);
                    context.Response.ContentLength64 = bytes.Length;
                    context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                }
            }
            catch (Exception) { context.Response.StatusCode = 599; }
            finally { context.Response.Close(); }
        }

        public void Dispose()
        {
            _listener.Close();
        }
    }
}
