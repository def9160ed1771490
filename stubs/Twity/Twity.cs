// Stand-in for Twity (a Twitter sign-in and posting client) and TwitterKit's stored settings. Sign-in
// services are not reached here: asking for a request or access token ends at once and reports failure,
// leaving the tokens as they were.
using System;
using System.Collections;

namespace Twity
{
    public static class Oauth
    {
        public static string accessToken;
        public static string accessTokenSecret;
        public static string requestToken;
        public static string oauth_verifier;
        public static string authorizeURL;
    }

    public static class Client
    {
        public static IEnumerator GenerateRequestToken(Action<bool> callback)
        {
            yield return null;
            callback(false);
        }

        public static IEnumerator GenerateAccessToken(string pin, Action<bool> callback)
        {
            yield return null;
            callback(false);
        }
    }
}

namespace TwitterKit.Unity.Settings
{
    public static class TwitterSettings
    {
        public static string AccessToken { get; set; }
        public static string AccessTokenSecret { get; set; }
        public static string PinCode { get; set; }
    }
}
