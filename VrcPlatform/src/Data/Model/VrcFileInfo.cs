/*
 * Describes one VRC file entry as strings: owner id, name, relation id, status, creation time,
 * share target, share request and service id.
 */
using SimpleJSON;

namespace Vrc.Platform.Data.Model
{
    public class VrcFileInfo
    {
        public string VrcId { get; set; }
        public string Name { get; set; }
        public string RelationId { get; set; }
        public string Status { get; set; }
        public string CreateDateTime { get; set; }

        public string ShareToVrcId { get; set; }
        public string ShareToName { get; set; }

        
        public string ServiceId { get; set; }

        public string ShareRequestId { get; set; }
    }
}
