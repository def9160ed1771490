using System;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Text;

namespace Caldatra.VroidSdk.Api.DataModel
{
    /// <summary>
    /// Tokens of the signed-in account, as the token endpoint returns them and as the account file
    /// keeps them.
    /// </summary>
    [DataContract]
    public sealed class Account
    {
        [DataMember(Name = "access_token")]
        public string AccessToken { get; set; }

        [DataMember(Name = "refresh_token")]
        public string RefreshToken { get; set; }

        [DataMember(Name = "token_type")]
        public string TokenType { get; set; }

        /// <summary>
        /// Lifetime of the access token in seconds, counted from CreatedAt.
        /// </summary>
        [DataMember(Name = "expires_in")]
        public long ExpiresIn { get; set; }

        /// <summary>
        /// Unix time in seconds at which the token was issued.
        /// </summary>
        [DataMember(Name = "created_at")]
        public long CreatedAt { get; set; }

        public bool IsExpired(DateTimeOffset now)
        {
            return now.ToUnixTimeSeconds() >= CreatedAt + ExpiresIn;
        }

        public static Account FromJson(string json)
        {
            var serializer = new DataContractJsonSerializer(typeof(Account));
            using (var stream = new MemoryStream(Encoding.UTF8.GetBytes(json)))
            {
                return (Account) serializer.ReadObject(stream);
            }
        }

        public string ToJson()
        {
            var serializer = new DataContractJsonSerializer(typeof(Account));
            using (var stream = new MemoryStream())
            {
                serializer.WriteObject(stream, this);
                return Encoding.UTF8.GetString(stream.ToArray());
            }
        }
    }
}
