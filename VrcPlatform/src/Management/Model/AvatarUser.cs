/*
 * One locally stored account record. DataFactory finds it by UserId or VrcId and writes AvatarList
 * to the file in list order.
 */
using System.Collections.Generic;

namespace Vrc.Platform.Management.Model
{
    public class AvatarUser
    {
        public string VrcId { get; set; }
        public string Password { get; set; }
        public string UserId { get; set; }
        public string UpdateDt { get; set; }

        public List<AvatarInfo> AvatarList { get; set; }
    }
}
