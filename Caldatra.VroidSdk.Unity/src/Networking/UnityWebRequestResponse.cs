/*
 * Copies a finished UnityWebRequest into plain properties, so the values stay readable after the
 * connection disposes the request.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Caldatra.VroidSdk.Networking;
using UnityEngine.Networking;

namespace Caldatra.VroidSdk.Unity.Networking
{
    public class UnityWebRequestResponse : IHttpResponse
    {
        public string RawErrorMessage { get; private set; }
        public int StatusCode { get; private set; }
        public Dictionary<string, string> ResponseHeaders { get; private set; }
        public string Method { get; private set; }
        public Uri Uri { get; private set; }
        public bool IsNetworkError { get; private set; }
        public bool IsHttpError { get; private set; }
        public bool IsDone { get; private set; }
        public string Text { get; private set; }
        public byte[] Data { get; private set; }

        public UnityWebRequestResponse(UnityWebRequest request)
        {
            Method = request.method;
            Uri = request.uri;
            RawErrorMessage = request.error;
            // This can be null when no response arrived, for example after a network error.
            ResponseHeaders = request.GetResponseHeaders();
            StatusCode = (int) request.responseCode;
            IsNetworkError = request.isNetworkError;
            IsHttpError = request.isHttpError;
            IsDone = request.isDone;
            // After a network error there is no body, so Data and Text both carry the error
            // message, with Data holding its UTF-8 bytes.
            if (request.isNetworkError)
            {
                Data = Encoding.UTF8.GetBytes(request.error);
                Text = request.error;
            }
            else
            {
                Data = request.downloadHandler.data;
                Text = request.downloadHandler.text;
            }
        }
    }
}
