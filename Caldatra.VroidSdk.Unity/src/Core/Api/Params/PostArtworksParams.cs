/*
 * Builds the artwork post form from a caption, an age limit sent as its integer value, the
 * uploaded media ids and an archive flag.
 */
using System.Collections.Generic;
using Caldatra.VroidSdk.Api.DataModel;
using Caldatra.VroidSdk.Networking.Connections;

namespace Caldatra.VroidSdk.Api.Params
{
    /// <summary>
    /// The form that posts an artwork made of uploaded media.
    /// </summary>
    public class PostArtworksParams : HttpParam
    {
        public PostArtworksParams(string caption, EnumAgeLimit ageLimit, List<string> artworkMediaIds, bool isArchived)
        {
            AddField("caption", caption);
            AddField("age_limit", ((int) ageLimit).ToString());
            // Each id gets its own indexed field in list order, e.g. ids ["a","b"] add
            // artwork_media_ids[0]=a and artwork_media_ids[1]=b; an empty list adds none.
            for (var i = 0; i < artworkMediaIds.Count; i++)
            {
                AddField($"artwork_media_ids[{i}]", artworkMediaIds[i]);
            }
            AddField("is_archived", isArchived ? "true" : "false");
        }
    }
}
