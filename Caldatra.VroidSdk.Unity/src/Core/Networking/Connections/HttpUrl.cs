/*
 * Joins host and path with exactly one slash: "h/" and "/api" give "h/api".
 */
namespace Caldatra.VroidSdk.Networking.Connections
{
    public sealed class HttpUrl : IHttpUrl
    {
        public string FullPathUrl { get; }

        public HttpUrl(string host, string path)
        {
            FullPathUrl = host.TrimEnd('/') + "/" + path.TrimStart('/');
        }
    }
}
