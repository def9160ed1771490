/*
 * A factory that gives each request a new UnityWebRequestConnection, all sharing one
 * SynchronizationContext for their Task methods.
 */
using Caldatra.VroidSdk.Networking;
using Caldatra.VroidSdk.Networking.Connections;
using Caldatra.VroidSdk.Networking.Drivers;
using System.Threading;

namespace Caldatra.VroidSdk.Unity.Networking.Drivers
{
    public sealed class UnityWebRequestDriver : IHttpConnectionDriver
    {
        private readonly SynchronizationContext _context;

        public UnityWebRequestDriver(SynchronizationContext context)
        {
            _context = context;
        }

        /// <summary>
        /// The timeout defaults to 30 seconds, and header may be null.
        /// </summary>
        public IHttpConnection Create(IHttpUrl url, IHttpHeader header = null, long timeout = 30)
        {
            return new UnityWebRequestConnection(url, header, timeout, _context);
        }
    }
}
