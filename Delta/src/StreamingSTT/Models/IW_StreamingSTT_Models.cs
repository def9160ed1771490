/*
 * JSON shapes for the speech-to-text exchange, serialized by Newtonsoft.Json under the key given
 * in each JsonProperty attribute. RequestData pairs a command with an untyped value. ResponseData
 * carries a type, a status and a string value. AuthData holds the fields of an authentication
 * message.
 */
using Newtonsoft.Json;

namespace StreamingSTT.Models
{
    class RequestData
    {
        [JsonProperty("command")]
        public string command
        {
            get;
            set;
        }
        /// <summary>
        /// Typed object so one shape can carry strings or numbers; Newtonsoft writes whatever
        /// runtime type is assigned.
        /// </summary>
        [JsonProperty("value")]
        public object value
        {
            get;
            set;
        }
    }

    class ResponseData
    {
        [JsonProperty("type")]
        public string type
        {
            get;
            set;
        }
        [JsonProperty("status")]
        public string status
        {
            get;
            set;
        }
        [JsonProperty("value")]
        public string value
        {
            get;
            set;
        }
    }

    class AuthData
    {
        [JsonProperty("accessKey")]
        public string accessKey
        {
            get;
            set;
        }

        [JsonProperty("nonce")]
        public string nonce
        {
            get;
            set;
        }

        [JsonProperty("signature")]
        public string signature
        {
            get;
            set;
        }

        /// <summary>
        /// The C# name differs from the JSON key, which is the all-lowercase remoteurl.
        /// </summary>
        [JsonProperty("remoteurl")]
        public string remoteUrl
        {
            get;
            set;
        }

        [JsonProperty("contractId")]
        public string contractId
        {
            get;
            set;
        }
    }
}
