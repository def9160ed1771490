using System.Collections.Generic;

namespace Caldatra.VroidSdk.Networking
{
    /// <summary>
    /// A finished HTTP exchange, whatever carried it.
    /// </summary>
    public interface IHttpResponse
    {
        string RawErrorMessage { get; }
        int StatusCode { get; }
        Dictionary<string, string> ResponseHeaders { get; }
        bool IsNetworkError { get; }
        bool IsHttpError { get; }
        string Text { get; }
        byte[] Data { get; }
    }
}
