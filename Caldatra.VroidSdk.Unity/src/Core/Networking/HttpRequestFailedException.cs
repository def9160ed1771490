using System;

namespace Caldatra.VroidSdk.Networking
{
    /// <summary>
    /// A request that ended in a network error or a non-2xx status. Response is null when the
    /// failure was raised from a message alone.
    /// </summary>
    public class HttpRequestFailedException : Exception
    {
        public IHttpResponse Response { get; }

        public HttpRequestFailedException(string message) : base(message)
        {
        }

        public HttpRequestFailedException(IHttpResponse response)
            : base(string.IsNullOrEmpty(response.RawErrorMessage) ? $"HTTP {response.StatusCode}" : response.RawErrorMessage)
        {
            Response = response;
        }
    }
}
