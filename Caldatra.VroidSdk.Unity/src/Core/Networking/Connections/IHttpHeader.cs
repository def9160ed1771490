/*
 * Supplies request headers as name-to-value pairs, one value per name.
 */
using System.Collections.Generic;

namespace Caldatra.VroidSdk.Networking.Connections
{
    public interface IHttpHeader
    {
        Dictionary<string, string> ToDictionary();
    }
}
