using System.Net.Http;
using System.Threading;
using Caldatra.VroidSdk.Networking.Connections;

namespace Caldatra.VroidSdk.Networking.Drivers
{
    /// <summary>
    /// Sends requests with System.Net.Http on pool threads; callback results are posted to the
    /// context given here (run in place when it is null). One HttpClient serves every connection.
    /// </summary>
    public sealed class HttpClientDriver : IHttpConnectionDriver
    {
        private static readonly HttpClient s_httpClient = new HttpClient(new HttpClientHandler {AllowAutoRedirect = true})
        {
            // Each request sets its own timeout.
            Timeout = Timeout.InfiniteTimeSpan
        };

        private readonly SynchronizationContext _context;

        public HttpClientDriver(SynchronizationContext context)
        {
            _context = context;
        }

        public IHttpConnection Create(IHttpUrl url, IHttpHeader header = null, long timeout = 30)
        {
            return new HttpClientConnection(s_httpClient, url, header, timeout, _context);
        }
    }
}
