using Caldatra.VroidSdk.Networking.Connections;

namespace Caldatra.VroidSdk.Api.Params
{
    /// <summary>
    /// The form that uploads the image (PNG) of a new artwork medium.
    /// </summary>
    public class PostArtworkMediaImagesParams : HttpParam
    {
        public PostArtworkMediaImagesParams(byte[] image)
        {
            AddField("image", image);
        }
    }
}
