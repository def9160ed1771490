/*
 * Turns a glTF image's bytes into a Texture2D. Data that starts with the Basis signature is
 * transcoded through the compressed-format path, and any other data is decoded with Unity's
 * LoadImage. Missing data yields an empty placeholder texture.
 */
using System.Threading.Tasks;

using UnityEngine;

using VRMShaders;

using Caldatra.Bassist.UnityIntegration;

namespace Caldatra.VroidSdk.Basis
{
    /// <summary>
    /// Implementation of VRM.ITextureDeserializer that supports loading `.basis`.
    /// </summary>
    public sealed class BasisTextureDeserializer : ITextureDeserializer
    {
        public async Task<Texture2D> LoadTextureAsync(DeserializingTextureInfo textureInfo, IAwaitCaller awaitCaller)
        {
	    var imageData = textureInfo.ImageData;
	    var useMipmap = textureInfo.UseMipmap;
	    var colorSpace = textureInfo.ColorSpace;

	    if (imageData == null)
	    {
	        // Null image data still yields a usable 2x2 texture, so material setup does not fail.
	        return new Texture2D(2, 2, TextureFormat.ARGB32, useMipmap, colorSpace == VRMShaders.ColorSpace.Linear);
	    }
	    else
        {
	        Texture2D texture;
    		// Only the first two bytes are checked to pick the Basis path.
    		if (imageData[0] == 's' && imageData[1] == 'B')
    		{
		        // `.basis`
		        texture = await BasisImageConversion.CreateAndLoadImageAsync(imageData, 0, new CompressedTextureFormatSelector(false, colorSpace == VRMShaders.ColorSpace.Linear), true, null);
    		}
    		else
    		{
			    texture = new Texture2D(2, 2, TextureFormat.ARGB32, useMipmap, colorSpace == VRMShaders.ColorSpace.Linear);
			    // LoadImage replaces the 2x2 placeholder size with the image's own dimensions.
			    texture.LoadImage(imageData);
		    }

		    // The texture is returned only after one frame has passed.
		    await awaitCaller.NextFrame();

		    return texture;
        }
    }
    }
}
