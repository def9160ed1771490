/*
 * One saved avatar entry inside AvatarUser.AvatarList. DataFactory matches entries by RelationId,
 * by ServiceId, or by Gender, Clothes and Body together, and stores each property under its own
 * name.
 */
namespace Vrc.Platform.Management.Model
{
    public class AvatarInfo
    {
        public string ServiceId { get; set; }
        public string RelationId { get; set; }

        public string OfflineQrCode { get; set; }

        public string VrcFileName { get; set; }

        public string Gender { get; set; }
        public string Clothes { get; set; }
        public string Body { get; set; }
        public string UpdateDt { get; set; }

        public string Motion { get; set; }
    }
}
