using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Text;

namespace Caldatra.VroidSdk.Oauth.DataModel
{
    /// <summary>
    /// The application's registration with the platform, as read from its credential JSON.
    /// </summary>
    [DataContract]
    public sealed class Credential
    {
        [DataMember(Name = "application_id")]
        public string ApplicationId { get; set; }

        [DataMember(Name = "secret")]
        public string Secret { get; set; }

        [DataMember(Name = "redirect_uri")]
        public string RedirectUri { get; set; }

        [DataMember(Name = "android_url_scheme")]
        public string AndroidUrlScheme { get; set; }

        [DataMember(Name = "ios_url_scheme")]
        public string IosUrlScheme { get; set; }

        /// <summary>
        /// Throws SerializationException when the text is not a credential JSON object.
        /// </summary>
        public static Credential FromJson(string json)
        {
            var serializer = new DataContractJsonSerializer(typeof(Credential));
            using (var stream = new MemoryStream(Encoding.UTF8.GetBytes(json)))
            {
                return (Credential) serializer.ReadObject(stream);
            }
        }
    }
}
