/*
 * Holds one clothing item's descriptive fields as plain strings, including its id, code, name,
 * type, gender, thumbnail and creation and update time stamps.
 */
using SimpleJSON;

namespace Vrc.Platform.Data.Model
{
    public class ClothesInfo
    {
        public string ClothesId { get; set; }
        public string ClothesCd { get; set; }
        public string ClothesName { get; set; }
        public string ClothesType { get; set; }
        public string Gender { get; set; }
        public string Thumbnail { get; set; }
        public string CreateDT { get; set; }
        public string UpdateDT { get; set; }

    }
}
