/*
 * The verbs a connection sends; HttpClientConnection maps each one to HttpMethod.
 */
namespace Caldatra.VroidSdk.Networking
{
    public enum HTTPMethod
    {
        Get,
        Post,
        Put,
        Delete
    }
}
