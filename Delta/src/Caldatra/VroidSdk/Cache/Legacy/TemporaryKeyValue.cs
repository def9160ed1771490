/*
 * Pairs one key with its LegacyCacheData in the older store format, using the underscored member
 * names.
 */
using System.Runtime.Serialization;

namespace Caldatra.VroidSdk.Cache.Legacy
{
    [DataContract]
    internal sealed class TemporaryKeyValue
    {
        [DataMember(Name = "_key")]
        public string Key { get; set; }

        [DataMember(Name = "_value")]
        public LegacyCacheData Value { get; set; }
    }
}
