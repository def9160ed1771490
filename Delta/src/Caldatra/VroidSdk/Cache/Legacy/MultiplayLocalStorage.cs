/*
 * Root of the older key/value store format: a list of entries under the member name "_data".
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Caldatra.VroidSdk.Cache.Legacy
{
    [DataContract]
    internal sealed class MultiplayLocalStorage
    {
        [DataMember(Name = "_data")]
        public List<TemporaryKeyValue> Data { set; get; }
    }
}
