/*
 * Gets a JWT for the translation API by posting the access and secret keys as JSON to a token
 * endpoint.
 */
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace common
{
    /// <summary>
    /// 翻訳APIへのHTTPの手伝い
    /// </summary>
    public static class HttpUtils
    {
        /// <summary>
        /// アクセスキーとシークレットキーをトークン発行先に送り、duration 秒有効なJWTを受け取る
        /// </summary>
        public static async Task<string> GenerateJwtDataAsync(string accessKey, string secretKey, int duration, string endpoint)
        {
            // The anonymous type gives the JSON names accessKey, secretKey and duration.
            string body = JsonConvert.SerializeObject(new { accessKey, secretKey, duration });
            using (var client = new HttpClient())
            using (var content = new StringContent(body, Encoding.UTF8, "application/json"))
            using (var response = await client.PostAsync(endpoint, content))
            {
                // A non-success status throws HttpRequestException, and a reply without
                // data.encodedJWT gives null.
                response.EnsureSuccessStatusCode();
                var json = JObject.Parse(await response.Content.ReadAsStringAsync());
                return (string)json["data"]?["encodedJWT"];
            }
        }
    }
}
