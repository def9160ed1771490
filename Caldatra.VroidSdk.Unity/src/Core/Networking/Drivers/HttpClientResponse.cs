/*
 * Holds a finished exchange in one of two shapes. One is a received status with headers and body.
 * The other is a network error with status 0, whose message is also stored as the body, so Text
 * reads it back.
 */
using System.Collections.Generic;
using System.Text;

namespace Caldatra.VroidSdk.Networking.Drivers
{
    /// <summary>
    /// A finished HttpClient exchange. A network error has status 0 and its message as Text.
    /// </summary>
    public sealed class HttpClientResponse : IHttpResponse
    {
        public string RawErrorMessage { get; }
        public int StatusCode { get; }
        public Dictionary<string, string> ResponseHeaders { get; }
        public bool IsNetworkError { get; }
        /// <summary>
        /// Network errors never count as HTTP errors; 200 to 299 pass, while 199 or 300 count as
        /// errors.
        /// </summary>
        public bool IsHttpError => !IsNetworkError && (StatusCode < 200 || StatusCode >= 300);
        public string Text => Encoding.UTF8.GetString(Data);
        public byte[] Data { get; }

        public HttpClientResponse(int statusCode, string reasonPhrase, Dictionary<string, string> headers, byte[] data)
        {
            StatusCode = statusCode;
            ResponseHeaders = headers;
            Data = data;
            // This runs after StatusCode is set because IsHttpError reads it. A 404 with reason
            // "Not Found" gives "HTTP/1.1 404 Not Found", and any 2xx status gives "".
            RawErrorMessage = IsHttpError ? $"HTTP/1.1 {statusCode} {reasonPhrase}" : "";
        }

        public HttpClientResponse(string networkError)
        {
            IsNetworkError = true;
            RawErrorMessage = networkError;
            ResponseHeaders = new Dictionary<string, string>();
            Data = Encoding.UTF8.GetBytes(networkError);
        }
    }
}
