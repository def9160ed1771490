/*
 * Plain data classes for a character model reply, nested as the JSON is: the model holds its
 * character, portrait, latest version and license, and the character holds its user.
 */
namespace Caldatra.VroidSdk.Api.DataModel
{
    /// <summary>
    /// A published character model.
    /// </summary>
    public class CharacterModel
    {
        /// <summary>
        /// The only member of the model that ModelDataCache.Fetch reads; it is the id a download
        /// license is posted for.
        /// </summary>
        public string id;
        public Character character;
        public PortraitImage portrait_image;
        public CharacterModelVersion latest_character_model_version;
        public CharacterLicense license;
    }

    public class Character
    {
        public string name;
        public User user;
    }

    public class User
    {
        public string name;
    }

    public class PortraitImage
    {
        public WebImage sq150;
    }

    public class WebImage
    {
        public string url;
    }

    public class CharacterModelDetail
    {
        public CharacterModel character_model;
    }
}
