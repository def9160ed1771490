namespace Caldatra.VroidSdk.Networking.Connections
{
    public interface IHttpUrl
    {
        /// <summary>
        /// Host and path joined, without the query string.
        /// </summary>
        string FullPathUrl { get; }
    }
}
