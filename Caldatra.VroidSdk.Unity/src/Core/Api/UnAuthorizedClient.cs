/*
 * Creates API connections without account credentials: the request path is joined to the config's
 * host, the given headers and timeout go to the driver, and the param is attached to the returned
 * connection.
 */
using System.Collections.Generic;
using Caldatra.VroidSdk.Networking.Connections;
using Caldatra.VroidSdk.Networking.Drivers;

namespace Caldatra.VroidSdk.Api
{
    /// <summary>
    /// API connections to the config's host without an account: no Authorization header.
    /// </summary>
    public sealed class UnAuthorizedClient : IApiRequestable
    {
        private readonly ISdkConfig _config;
        private readonly IHttpConnectionDriver _driver;

        public UnAuthorizedClient(ISdkConfig config, IHttpConnectionDriver driver)
        {
            _config = config;
            _driver = driver;
        }

        public IHttpConnection ApiConnection(string requestPath, IHttpParam param = null,
            Dictionary<string, string> headers = null, long timeout = 30)
        {
            var connection = _driver.Create(new HttpUrl(_config.HttpHostUrl, requestPath), new HttpHeader(headers), timeout);
            // param may be null, its default, and is assigned as given.
            connection.Param = param;
            return connection;
        }
    }
}
