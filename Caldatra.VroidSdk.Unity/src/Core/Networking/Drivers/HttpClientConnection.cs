/*
 * Carries out one HTTP exchange for the SDK. CreateRequest builds the message from the URL, the
 * headers and Param. SendAsync sends it over the shared HttpClient under a per-request timeout,
 * reads the body in chunks and records the result in an HttpClientResponse. Network errors,
 * timeouts and non-2xx statuses all end as HttpRequestFailedException. The callback forms wrap
 * this Task path in a continuation that hands the outcome to OnContext, the same route progress
 * reports take. Param is read when the request is built, so it has to be set before a verb is
 * called.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Caldatra.VroidSdk.Networking.Connections;

namespace Caldatra.VroidSdk.Networking.Drivers
{
    /// <summary>
    /// One request over HttpClient. Callback forms and progress reports run on the driver's
    /// context; Task forms complete on a pool thread.
    /// </summary>
    public sealed class HttpClientConnection : IHttpConnection
    {
        /// <summary>
        /// Chunk size for reading the response body; download progress is reported after each read,
        /// so at most once per 16 KiB.
        /// </summary>
        private const int BufferSize = 16 * 1024;

        private readonly HttpClient _httpClient;
        private readonly IHttpUrl _url;
        private readonly IHttpHeader _header;
        /// <summary>
        /// In seconds, converted with TimeSpan.FromSeconds; it covers both sending and reading the
        /// body.
        /// </summary>
        private readonly long _timeout;
        /// <summary>
        /// When this is null, callbacks and progress reports run on whichever thread produced them.
        /// </summary>
        private readonly SynchronizationContext _context;

        public Action<float> OnDownloadProgressChanged { get; set; }
        public Action<float> OnUploadProgressChanged { get; set; }
        public IHttpParam Param { get; set; }

        public HttpClientConnection(HttpClient httpClient, IHttpUrl url, IHttpHeader header, long timeout,
            SynchronizationContext context)
        {
            _httpClient = httpClient;
            _url = url;
            _header = header;
            _timeout = timeout;
            _context = context;
        }

        public void GetAsync(Action<IHttpResponse> onSuccess, Action<HttpRequestFailedException> onError) =>
            Send(HTTPMethod.Get, onSuccess, onError);

        public Task<IHttpResponse> GetAsync() => SendAsync(HTTPMethod.Get);

        public void PostAsync(Action<IHttpResponse> onSuccess, Action<HttpRequestFailedException> onError) =>
            Send(HTTPMethod.Post, onSuccess, onError);

        public Task<IHttpResponse> PostAsync() => SendAsync(HTTPMethod.Post);

        public void PutAsync(Action<IHttpResponse> onSuccess, Action<HttpRequestFailedException> onError) =>
            Send(HTTPMethod.Put, onSuccess, onError);

        public Task<IHttpResponse> PutAsync() => SendAsync(HTTPMethod.Put);

        public void DeleteAsync(Action<IHttpResponse> onSuccess, Action<HttpRequestFailedException> onError) =>
            Send(HTTPMethod.Delete, onSuccess, onError);

        public Task<IHttpResponse> DeleteAsync() => SendAsync(HTTPMethod.Delete);

        private void Send(HTTPMethod method, Action<IHttpResponse> onSuccess, Action<HttpRequestFailedException> onError)
        {
            // The continuation runs on the thread pool. It reads task.Result only when no failure
            // was found, so a faulted task never rethrows here.
            SendAsync(method).ContinueWith(task =>
            {
                // A failure raised by SendAsync passes through unchanged. Any other fault is
                // wrapped with its inner message and has no Response.
                var failure = task.Exception?.InnerException as HttpRequestFailedException
                              ?? (task.Exception != null ? new HttpRequestFailedException(task.Exception.InnerException?.Message) : null);
                OnContext(() =>
                {
                    if (failure != null)
                    {
                        onError?.Invoke(failure);
                    }
                    else
                    {
                        onSuccess?.Invoke(task.Result);
                    }
                });
            }, TaskScheduler.Default);
        }

        /// <summary>
        /// Faults with HttpRequestFailedException on a network error, a timeout or a non-2xx status.
        /// </summary>
        private async Task<IHttpResponse> SendAsync(HTTPMethod method)
        {
            IHttpResponse response;
            // A single token covers both the send and the whole body read, so a slow download can
            // still time out after the headers have arrived.
            using (var timeout = new CancellationTokenSource(TimeSpan.FromSeconds(_timeout)))
            using (var request = CreateRequest(method))
            {
                try
                {
                    // ResponseHeadersRead returns as soon as the headers arrive, which lets
                    // ReadBody stream the body and report progress instead of buffering it first.
                    using (var message = await _httpClient
                               .SendAsync(request, HttpCompletionOption.ResponseHeadersRead, timeout.Token)
                               .ConfigureAwait(false))
                    {
                        // Upload has no byte-level progress here; it jumps to 1 once the server
                        // has answered.
                        ReportProgress(OnUploadProgressChanged, 1f);
                        var data = await ReadBody(message, timeout.Token).ConfigureAwait(false);
                        // Response and content headers are merged into one map. A name that
                        // appears more than once, or has several values, is joined with ", ".
                        var headers = message.Headers.Concat(message.Content.Headers)
                            .GroupBy(pair => pair.Key)
                            .ToDictionary(group => group.Key, group => string.Join(", ", group.SelectMany(pair => pair.Value)));
                        response = new HttpClientResponse((int) message.StatusCode, message.ReasonPhrase, headers, data);
                    }
                }
                catch (OperationCanceledException)
                {
                    // The only token passed is the timeout's, so any cancellation is reported as a
                    // timeout network error.
                    response = new HttpClientResponse("Request timeout");
                }
                catch (HttpRequestException e)
                {
                    // HttpRequestException usually wraps the underlying socket or TLS error, whose
                    // message is more specific than its own.
                    response = new HttpClientResponse(e.InnerException?.Message ?? e.Message);
                }
                catch (IOException e)
                {
                    response = new HttpClientResponse(e.Message);
                }
            }

            // Non-2xx bodies have already been read in full above, so the Response of the thrown
            // exception carries the server's error body.
            if (response.IsNetworkError || response.IsHttpError)
            {
                throw new HttpRequestFailedException(response);
            }

            return response;
        }

        private HttpRequestMessage CreateRequest(HTTPMethod method)
        {
            var url = _url.FullPathUrl;
            HttpContent content = null;
            switch (method)
            {
                case HTTPMethod.Get:
                case HTTPMethod.Delete:
                    // A null Param appends nothing, and GET and DELETE never get a body.
                    url += Param?.ToQuery();
                    break;
                default:
                    // POST and PUT always send a body, which is an empty form when Param is null.
                    content = CreateContent();
                    break;
            }

            var request = new HttpRequestMessage(ToHttpMethod(method), url) {Content = content};
            if (_header != null)
            {
                foreach (var pair in _header.ToDictionary())
                {
                    // Content headers (Content-Type ...) belong to the body.
                    if (!request.Headers.TryAddWithoutValidation(pair.Key, pair.Value))
                    {
                        // Removing first lets the caller's value replace the Content-Type that
                        // form and multipart content set themselves. With no content, as for GET
                        // and DELETE, such headers are dropped.
                        request.Content?.Headers.Remove(pair.Key);
                        request.Content?.Headers.TryAddWithoutValidation(pair.Key, pair.Value);
                    }
                }
            }

            return request;
        }

        /// <summary>
        /// Text fields as a url-encoded form; with binary fields, everything as multipart form data.
        /// </summary>
        private HttpContent CreateContent()
        {
            if (Param == null)
            {
                return new FormUrlEncodedContent(new Dictionary<string, string>());
            }

            if (!Param.HasBinaryFile)
            {
                return new FormUrlEncodedContent(Param.GetTextFields());
            }

            var multipart = new MultipartFormDataContent();
            foreach (var pair in Param.GetTextFields())
            {
                // Null text values are sent as empty parts.
                multipart.Add(new StringContent(pair.Value ?? ""), pair.Key);
            }

            foreach (var pair in Param.GetBinaryFields())
            {
                // Each binary part uses its field name as its file name as well.
                multipart.Add(new ByteArrayContent(pair.Value), pair.Key, pair.Key);
            }

            return multipart;
        }

        private async Task<byte[]> ReadBody(HttpResponseMessage message, CancellationToken token)
        {
            var length = message.Content.Headers.ContentLength;
            using (var stream = await message.Content.ReadAsStreamAsync().ConfigureAwait(false))
            using (var body = new MemoryStream())
            {
                var buffer = new byte[BufferSize];
                int read;
                while ((read = await stream.ReadAsync(buffer, 0, buffer.Length, token).ConfigureAwait(false)) > 0)
                {
                    body.Write(buffer, 0, read);
                    // The length is null or 0 when the server sends no Content-Length, and then
                    // only the final 1 is reported. With 40000 bytes expected and 16384 read so
                    // far, the report is 0.4096.
                    if (length > 0)
                    {
                        ReportProgress(OnDownloadProgressChanged, Math.Min(1f, (float) body.Length / length.Value));
                    }
                }

                // Sent once at the end in every case, even for an empty body.
                ReportProgress(OnDownloadProgressChanged, 1f);
                return body.ToArray();
            }
        }

        private void ReportProgress(Action<float> onProgress, float value)
        {
            if (onProgress != null)
            {
                OnContext(() => onProgress(value));
            }
        }

        private void OnContext(Action action)
        {
            if (_context == null)
            {
                action();
            }
            else
            {
                // Post queues the action, so the callback runs after the current code returns, not
                // inline.
                _context.Post(_ => action(), null);
            }
        }

        private static HttpMethod ToHttpMethod(HTTPMethod method)
        {
            switch (method)
            {
                case HTTPMethod.Post:
                    return HttpMethod.Post;
                case HTTPMethod.Put:
                    return HttpMethod.Put;
                case HTTPMethod.Delete:
                    return HttpMethod.Delete;
                default:
                    // Get also serves as the fallback for any value not listed.
                    return HttpMethod.Get;
            }
        }
    }
}
