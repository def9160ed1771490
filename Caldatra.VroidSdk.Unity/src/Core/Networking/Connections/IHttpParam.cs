using System.Collections.Generic;

namespace Caldatra.VroidSdk.Networking.Connections
{
    /// <summary>
    /// Request parameters: sent as a query string by GET and DELETE, as a form body by POST and PUT.
    /// </summary>
    public interface IHttpParam
    {
        bool HasBinaryFile { get; }
        Dictionary<string, string> GetTextFields();
        Dictionary<string, byte[]> GetBinaryFields();
        /// <summary>
        /// "?name=value&amp;..." with the text fields escaped, or "" when there are none.
        /// </summary>
        string ToQuery();
    }
}
