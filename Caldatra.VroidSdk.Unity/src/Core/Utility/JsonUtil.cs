using Newtonsoft.Json;

namespace Caldatra.VroidSdk.Utility
{
    public static class JsonUtil
    {
        /// <summary>
        /// Dates stay the text the server sent; enums are read from their names.
        /// </summary>
        private static readonly JsonSerializerSettings s_settings = new JsonSerializerSettings
        {
            DateParseHandling = DateParseHandling.None
        };

        public static T Deserialize<T>(string json)
        {
            return JsonConvert.DeserializeObject<T>(json, s_settings);
        }
    }
}
