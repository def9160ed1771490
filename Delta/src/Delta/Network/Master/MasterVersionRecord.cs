/*
 * Holds one master's name, version number and byte size; MasterDataManager matches these by name
 * to choose between downloading and loading from cache.
 */
using SQLite4Unity3d;

namespace Delta.Network.Master
{
    [Table("version")]
    public class MasterVersionRecord : IMasterDataRecord
    {
        public string name { get; set; }

        public int version { get; set; }

        public int size { get; set; }

        /// <summary>
        /// Logs only name and version and leaves out size.
        /// </summary>
        public string RecordString()
        {
            return "name: " + name + " version: " + version;
        }
    }
}
