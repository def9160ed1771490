namespace Caldatra.VroidSdk.Api.DataModel
{
    /// <summary>
    /// An uploaded image that an artwork can be made from.
    /// </summary>
    public class ArtworkMedium
    {
        public string id;
    }

    public class ArtworkDetail
    {
        public Artwork artwork;
    }

    public class Artwork
    {
        public string id;
    }
}
