using Caldatra.VroidSdk.Networking.Connections;

namespace Caldatra.VroidSdk.Networking.Drivers
{
    /// <summary>
    /// Makes the connections the SDK sends its requests through.
    /// </summary>
    public interface IHttpConnectionDriver
    {
        /// <param name="timeout">In seconds.</param>
        IHttpConnection Create(IHttpUrl url, IHttpHeader header = null, long timeout = 30);
    }
}
