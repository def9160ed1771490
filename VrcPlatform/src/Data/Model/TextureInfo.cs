/*
 * Pairs texture bytes with an extension string and a URL.
 */
using SimpleJSON;

namespace Vrc.Platform.Data.Model
{
    public class TextureInfo
    {
        public byte[] Data { get; set; }
        public string Ext { get; set; }
        public string Url { get; set; }
    }
}
