/*
 * An obsolete contract for the legacy singleton login flow. Init must run before the other calls.
 * After that, callers can check or refresh a stored session, run a browser login and register its
 * code, create authorized connections, or log out.
 */
using System;
using System.Collections.Generic;
using Caldatra.VroidSdk.Networking;
using Caldatra.VroidSdk.Networking.Connections;
using Caldatra.VroidSdk.Networking.Drivers;
using Caldatra.VroidSdk.Oauth;

namespace Caldatra.VroidSdk.Unity.Oauth.Legacy
{
    [Obsolete("IAuthentication is deprecated. Please use Oauth.Client")]
    public interface IAuthentication
    {
        Client Client { get; }
        void Init(AuthenticateMetaData metaData);
        void Init(AuthenticateMetaData metaData, IHttpConnectionDriver driver);
        bool IsAuthorized();
        void AuthorizeWithExistAccount(Action<bool> onExistAccountAuthSuccess, Action<HttpRequestFailedException> onAuthError);
        void RefreshExistAccountForce(Action<bool> onExistAccountAuthSuccess, Action<HttpRequestFailedException> onAuthError);
        /// <summary>
        /// Returns the state value the client generated for this login attempt.
        /// </summary>
        string BrowserAuthorized(string redirectUri, string scope, string codeChallenge, Action<bool> onRegistered);
        void RegisterCode(string oauthCode, string redirectUri, string codeVerifier);
        void Logout();
        IHttpConnection CreateAuthorizedHttpConnection(string requestPath, HTTPMethod method, IHttpParam param, Dictionary<string, string> headers);
        void OnCompleteBrowseAuthorize();
    }
}
