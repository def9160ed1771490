using System.Collections.Generic;
using Caldatra.VroidSdk.Networking.Connections;

namespace Caldatra.VroidSdk.Api
{
    /// <summary>
    /// Makes connections to the platform's API, signed in or not.
    /// </summary>
    public interface IApiRequestable
    {
        /// <param name="timeout">In seconds.</param>
        IHttpConnection ApiConnection(string requestPath, IHttpParam param = null,
            Dictionary<string, string> headers = null, long timeout = 30);
    }
}
