/*
 * Maps the texture extension JSON, a single integer image index under "source".
 */
using System.Runtime.Serialization;

namespace Caldatra.VroidSdk.Basis
{
    [DataContract]
    public sealed class CALDATRA_texture_basis
    {
        [DataMember(Name = "source")]
        public int source;
    }
}
