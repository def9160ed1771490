/*
 * Runs one HTTP request per call with UnityWebRequest, in two forms for each verb. The callback
 * form starts the request on the calling thread; the Task form posts the start to the stored
 * SynchronizationContext. Both build the request, apply headers and the timeout, send it, and then
 * hand it to a coroutine on the shared HttpConnectionBehavior object. That coroutine reports
 * progress every frame, then wraps the finished request in UnityWebRequestResponse and passes it
 * to the success or error callback; the Task form maps these onto a TaskCompletionSource. Param
 * becomes a query string for GET and DELETE and a form body for POST and PUT.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Caldatra.VroidSdk.Networking;
using Caldatra.VroidSdk.Networking.Connections;
using UnityEngine;
using UnityEngine.Networking;

namespace Caldatra.VroidSdk.Unity.Networking.Drivers
{
    public sealed class UnityWebRequestConnection : IHttpConnection
    {
        /// <summary>
        /// The Task methods post their request work here, because UnityWebRequest and
        /// StartCoroutine are used from Unity's main thread.
        /// </summary>
        private SynchronizationContext _context;

        /// <summary>
        /// Invoked once per frame while the request runs, with a value from 0 to 1.
        /// </summary>
        public Action<float> OnDownloadProgressChanged { get; set; }
        
        public Action<float> OnUploadProgressChanged { get; set; }

        public IHttpUrl Url { get; private set; }
        public IHttpParam Param { get; set; }
        public IHttpHeader Header { get; set; }
        
        /// <summary>
        /// In seconds; it is cast to int for UnityWebRequest.timeout, where 0 means no timeout.
        /// </summary>
        private long Timeout { get; }

        public UnityWebRequestConnection(IHttpUrl url, IHttpHeader header, long timeout,
            SynchronizationContext context)
        {
            Url = url;
            Header = header;
            Timeout = timeout;
            _context = context;
        }

        public string BuildUrl()
        {
            // A null Param adds nothing. For example, if ToQuery returns "?page=2", a FullPathUrl
            // ending in /users gives /users?page=2.
            return Url.FullPathUrl + Param?.ToQuery();
        }

        public void DeleteAsync(Action<IHttpResponse> onSuccess, Action<HttpRequestFailedException> onError)
        {
            var webRequest = UnityWebRequest.Delete(BuildUrl());
            // UnityWebRequest.Delete attaches no download handler, so a buffer is added here to
            // make the response body readable.
            webRequest.downloadHandler =
                new DownloadHandlerBuffer();
            SetHeaders(webRequest);

            webRequest.timeout = (int) Timeout;

            // The request starts here; the coroutine only polls it until isDone.
            webRequest.SendWebRequest();

            // start coroutine on id
            HttpConnectionBehavior.Instance.StartCoroutine(InternalRequest(webRequest, onSuccess, onError));
        }

        public Task<IHttpResponse> DeleteAsync()
        {
            var tcs = new TaskCompletionSource<IHttpResponse>();
            // All work that touches UnityWebRequest runs inside the posted callback, so the
            // returned Task completes only when the coroutine finishes.
            _context.Post(_ =>
            {
                var webRequest = UnityWebRequest.Delete(BuildUrl());
                webRequest.downloadHandler =
                    new DownloadHandlerBuffer();
                SetHeaders(webRequest);

                webRequest.timeout = (int) Timeout;

                webRequest.SendWebRequest();

                // start coroutine on id
                HttpConnectionBehavior.Instance.StartCoroutine(InternalRequest(webRequest, tcs));
            }, null);
            return tcs.Task;
        }

        public void GetAsync(Action<IHttpResponse> onSuccess, Action<HttpRequestFailedException> onError)
        {
            var webRequest = UnityWebRequest.Get(BuildUrl());
            SetHeaders(webRequest);

            webRequest.timeout = (int) Timeout;

            webRequest.SendWebRequest();

            // start coroutine on id
            HttpConnectionBehavior.Instance.StartCoroutine(InternalRequest(webRequest, onSuccess, onError));
        }

        /// <summary>
        /// Same as the callback GetAsync, but started on the stored context and completed through
        /// the TaskCompletionSource.
        /// </summary>
        public Task<IHttpResponse> GetAsync()
        {
            var tcs = new TaskCompletionSource<IHttpResponse>();
            _context.Post(_ =>
            {
                var webRequest = UnityWebRequest.Get(BuildUrl());
                SetHeaders(webRequest);

                webRequest.timeout = (int) Timeout;

                webRequest.SendWebRequest();

                // start coroutine on id
                HttpConnectionBehavior.Instance.StartCoroutine(InternalRequest(webRequest, tcs));
            }, null);
            return tcs.Task;
        }

        public void PostAsync(Action<IHttpResponse> onSuccess, Action<HttpRequestFailedException> onError)
        {
            // With no Param an empty form is posted; the URL is FullPathUrl without a query, so
            // Param travels only in the body.
            var form = Param != null ? GetWWWForm() : new WWWForm();
            var webRequest = UnityWebRequest.Post(Url.FullPathUrl, form);
            SetHeaders(webRequest);

            webRequest.timeout = (int) Timeout;

            webRequest.SendWebRequest();

            // start coroutine on id
            HttpConnectionBehavior.Instance.StartCoroutine(InternalRequest(webRequest, onSuccess, onError));
        }

        public Task<IHttpResponse> PostAsync()
        {
            var tcs = new TaskCompletionSource<IHttpResponse>();
            
            _context.Post(_ =>
            {
                var form = Param != null ? GetWWWForm() : new WWWForm();
                var webRequest = UnityWebRequest.Post(Url.FullPathUrl, form);
                SetHeaders(webRequest);

                webRequest.timeout = (int) Timeout;

                webRequest.SendWebRequest();

                // start coroutine on id
                HttpConnectionBehavior.Instance.StartCoroutine(InternalRequest(webRequest, tcs));
            }, null);
            return tcs.Task;
        }

        public void PutAsync(Action<IHttpResponse> onSuccess, Action<HttpRequestFailedException> onError)
        {
            // Put takes raw bytes, so the form is encoded here and its headers, such as the
            // content type, are copied onto the request; with no Param the body is null.
            byte[] bodyData = null;
            Dictionary<string, string> formHeaders = null;
            if (Param != null)
            {
                var form = GetWWWForm();
                bodyData = form.data;
                formHeaders = form.headers;
            }

            var webRequest = UnityWebRequest.Put(Url.FullPathUrl, bodyData);
            if (formHeaders != null)
            {
                foreach (var keyValue in formHeaders)
                {
                    webRequest.SetRequestHeader(keyValue.Key, keyValue.Value);
                }
            }
            // Applied after the form headers, so a Header entry with the same name replaces the
            // form's value.
            SetHeaders(webRequest);

            webRequest.timeout = (int) Timeout;

            webRequest.SendWebRequest();

            // start coroutine on id
            HttpConnectionBehavior.Instance.StartCoroutine(InternalRequest(webRequest, onSuccess, onError));
        }

        public Task<IHttpResponse> PutAsync()
        {
            // Unlike the other Task methods, this one builds the form on the calling thread and
            // creates only the request itself on the context.
            byte[] bodyData = null;
            Dictionary<string, string> formHeaders = null;
            if (Param != null)
            {
                var form = GetWWWForm();
                bodyData = form.data;
                formHeaders = form.headers;
            }
            
            var tcs = new TaskCompletionSource<IHttpResponse>();
            _context.Post(_ =>
            {
                var webRequest = UnityWebRequest.Put(Url.FullPathUrl, bodyData);

                if (formHeaders != null)
                {
                    foreach (var keyValue in formHeaders)
                    {
                        webRequest.SetRequestHeader(keyValue.Key, keyValue.Value);
                    }
                }

                SetHeaders(webRequest);

                webRequest.timeout = (int) Timeout;

                webRequest.SendWebRequest();

                // start coroutine on id
                HttpConnectionBehavior.Instance.StartCoroutine(InternalRequest(webRequest, tcs));
            }, null);
            return tcs.Task;
        }

        /// <summary>
        /// Steps once per frame on HttpConnectionBehavior, calls exactly one of onError or
        /// onSuccess, and disposes the request after that callback returns.
        /// </summary>
        private IEnumerator InternalRequest(UnityWebRequest webRequest,
            Action<IHttpResponse> onSuccess, Action<HttpRequestFailedException> onError)
        {
            while (!webRequest.isDone)
            {
                // Progress is reported only while the request is unfinished, so no final 1.0 is
                // guaranteed before the result callback.
                OnDownloadProgressChanged?.Invoke(GetDownloadProgression(webRequest));
                OnUploadProgressChanged?.Invoke(webRequest.uploadProgress);
                yield return null;
            }

            var response = new UnityWebRequestResponse(webRequest);
            // HTTP errors (status 400 and up) and network errors both go to onError with the
            // response attached, so callers can still read its status code and body.
            if (webRequest.isHttpError || webRequest.isNetworkError)
            {
                onError?.Invoke(new HttpRequestFailedException(response));
            }
            else
            {
                onSuccess?.Invoke(response);
            }

            webRequest.Dispose();
        }

        /// <summary>
        /// Adapts the Task form onto the callback coroutine; the TrySet calls keep a second
        /// completion from throwing.
        /// </summary>
        private IEnumerator InternalRequest(UnityWebRequest webRequest,
            TaskCompletionSource<IHttpResponse> tcs)
        {
            return InternalRequest(webRequest,
                response =>
                {
                    tcs.TrySetResult(response);
                },
                error =>
                {
                    tcs.TrySetException(error);
                });
        }

        /// <summary>
        /// Binary fields are added before text fields; callers check that Param is not null before
        /// calling this.
        /// </summary>
        private WWWForm GetWWWForm()
        {
            var form = new WWWForm();
            if (Param.HasBinaryFile)
            {
                foreach (var pair in Param.GetBinaryFields())
                {
                    form.AddBinaryData(pair.Key, pair.Value);
                }
            }

            foreach (var pair in Param.GetTextFields())
            {
                form.AddField(pair.Key, pair.Value);
            }

            return form;
        }

        /// <summary>
        /// Header is optional; each of its entries overwrites any header of the same name already
        /// set.
        /// </summary>
        private void SetHeaders(UnityWebRequest webRequest)
        {
            if (Header != null)
            {
                foreach (var pair in Header.ToDictionary())
                {
                    webRequest.SetRequestHeader(pair.Key, pair.Value);
                }
            }
        }

        /// <summary>
        /// Uses Content-Length when the response headers contain it: 512 bytes out of 1024 gives
        /// 0.5, and a count above Content-Length is clamped to 1. With Content-Length 0 the
        /// division gives NaN or infinity, and the comparison then returns 1.
        /// </summary>
        private float GetDownloadProgression(UnityWebRequest webRequest)
        {
            var headers = webRequest.GetResponseHeaders(); // This method returns null until this UnityWebRequest has received a response from the remote host (meaning, after the request has completed).
            if (headers != null && headers.ContainsKey("Content-Length"))
            {
                // It seems a bug that downloaded_bytes counts a response header size while receiving data.
                // This code modifies a progress rate to be a result containing the header size.
                var progression = (float)webRequest.downloadedBytes / float.Parse(headers["Content-Length"]);
                return progression < 1f ? progression : 1f;
            }

            // Used while no headers have arrived, or when the response has no Content-Length.
            return webRequest.downloadProgress;
        }
    }
}
