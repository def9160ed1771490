/*
 * A fixed HTTP response that redirects the browser to a given address.
 */
namespace Caldatra.VroidSdk.Browser
{
    using System.Collections.Generic;
    using System.Text;

    using Networking;

    sealed class IndexHtmlResponse: IHttpResponse
    {
        public string RawErrorMessage { get; } = "";

        public string Text { get; }
        public byte[] Data => Encoding.UTF8.GetBytes(Text);
        public bool IsNetworkError { get; }
        public bool IsHttpError { get; }
        /// <summary>
        /// Status 301 together with the Location header below makes the client follow the redirect.
        /// </summary>
        public int StatusCode { get; } = 301;
        public Dictionary<string, string> ResponseHeaders { get; }

        public IndexHtmlResponse(string redirectTo)
        {
            ResponseHeaders = new Dictionary<string, string>();
            // The redirect target passed in is the only header.
            ResponseHeaders.Add("Location", redirectTo);
        }
    }
}
