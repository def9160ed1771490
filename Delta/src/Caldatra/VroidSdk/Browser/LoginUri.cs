/*
 * Holds the auth code and state values parsed from a callback URL, plus an exception type for a
 * callback URL that is invalid.
 */
namespace Caldatra.VroidSdk.Browser
{
    using System;

    using Networking;

    using AuthCodeObtainer = System.Func<string, string, Caldatra.VroidSdk.Oauth.IAuthCodeObtainable>;

    class AuthCodeUrlQuery
    {
        public string AuthCode { get; set; }
        public string State { get; set; }
    }

    class InvalidCallbackUrlException : Exception
    {
        public InvalidCallbackUrlException(string message) : base(message) { }
    }
}
