/*
 * Rewrites each glTF texture's source image index from its "CALDATRA_texture_basis" extension,
 * when that extension is present. Each texture's extension entries are scanned by key. The
 * matching value's raw JSON text is deserialized into the extension type, and its "source"
 * overwrites the texture's own.
 */
using System.Text;
using System.Runtime.Serialization.Json;
using System.IO;

using VRM;

using UniJSON;
using UniGLTF;

namespace Caldatra.VroidSdk.Basis
{
  /// <summary>
  /// Functionalities for composing external adons for glTF file.
  /// </summary>
  public static class GlbModifier
  {
    /// <summary>
    /// Apply `CALDATRA_texture_basis` extension explicitly.
    /// </summary>
    /// <param name="vrmData">VRMData</param>
    public static void ApplyTextureExtension(this VRMData vrmData)
    {
        foreach (var glTFTexture in vrmData.Data.GLTF.textures)
        {
            // Textures without extensions give null here and are left unchanged.
            var n0 = (glTFExtensionImport) glTFTexture.extensions;

            if ( n0 != null)
            {
                foreach (var n1 in n0.ObjectItems())
                {
                    if (n1.Key.Value.GetString() == "CALDATRA_texture_basis")
                    {
                        // Takes the raw JSON text of the extension object so the data-contract
                        // serializer can parse it.
                        var n2 = n1.Value.Value.Segment.ToString();

                        using (var stream = new MemoryStream(Encoding.UTF8.GetBytes(n2)))
                        {
                            var extension = (CALDATRA_texture_basis) new DataContractJsonSerializer(typeof(CALDATRA_texture_basis)).ReadObject(stream)!;
                            // Overwrites the source image index that came from the core glTF
                            // texture.
                            glTFTexture.source = extension.source;
                        }
                    }
                }
            }
        }
    }
  }
}
