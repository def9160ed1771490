/*
 * Extends Response with a clothes list, a base URL string, two raw clothes byte payloads and three
 * texture slots; unlike those in DataInfo, these TextureInfo properties are settable and may be
 * null.
 */
using System.Collections.Generic;
using SimpleJSON;

namespace Vrc.Platform.Data.Model
{
    public class ResponseClothes : Response
    {
        public List<ClothesInfo> ClothesList { get; set; }

        public string ResourceBaseUrl { get; set; }

        public byte[] ClothesAnim { get; set; }
        public byte[] ClothesDeformed { get; set; }

        public TextureInfo ClothesNormalMap { get; set; }
        public TextureInfo ClothesColorMap { get; set; }
        public TextureInfo ClothesMaskMap { get; set; }
    }
}
