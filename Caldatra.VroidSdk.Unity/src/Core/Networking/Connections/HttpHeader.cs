/*
 * Holds request headers as its own copy of the given dictionary, so later changes by the caller
 * don't reach it. A null dictionary gives an empty header set, and ToDictionary hands out a fresh
 * copy each time.
 */
using System.Collections.Generic;

namespace Caldatra.VroidSdk.Networking.Connections
{
    public sealed class HttpHeader : IHttpHeader
    {
        private readonly Dictionary<string, string> _headers;

        public HttpHeader(Dictionary<string, string> headers)
        {
            _headers = headers != null ? new Dictionary<string, string>(headers) : new Dictionary<string, string>();
        }

        public Dictionary<string, string> ToDictionary()
        {
            return new Dictionary<string, string>(_headers);
        }
    }
}
