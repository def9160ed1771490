using System;
using System.Collections.Generic;
using Caldatra.VroidSdk.Networking;
using Caldatra.VroidSdk.Networking.Connections;
using Caldatra.VroidSdk.Networking.Drivers;
using Caldatra.VroidSdk.Oauth;
using Caldatra.VroidSdk.Oauth.DataModel;
using Caldatra.VroidSdk.Unity.Networking.Drivers;

namespace Caldatra.VroidSdk.Unity.Oauth.Legacy
{
    /// <summary>
    /// Keeps the older sign-in interface working by forwarding every call to Oauth.Client. One
    /// shared instance serves the whole process.
    /// </summary>
    [Obsolete("Authentication is deprecated. Please use Oauth.Client")]
    public class Authentication : IAuthentication
    {
        // singleton instance
        private static IAuthentication s_instance;
        private BrowserAuthorizer _browserAuthorizer;

        private Client _client;
        public Client Client => _client;

        // hide default instance
        private Authentication() { }

        public static IAuthentication Instance
        {
            get
            {
                if(s_instance == null)
                {
                    // Created lazily on first access. Init must still run before the instance is
                    // usable.
                    s_instance = new Authentication();
                }

                return s_instance;
            }
        }

        public void Init(AuthenticateMetaData metaData)
        {
            // Captures the calling thread's SynchronizationContext, so call this from the Unity
            // main thread. The driver posts Task-based requests back to this context.
            Init(metaData, new UnityWebRequestDriver(System.Threading.SynchronizationContext.Current));
        }
        
        public void Init(AuthenticateMetaData metaData, IHttpConnectionDriver driver) {
            _client = new Client(metaData.Config, driver);
            _browserAuthorizer = new BrowserAuthorizer(metaData.AuthenticateSession);
        }

        /// <summary>
        /// Whether the login session exists
        /// </summary>
        /// <returns>Whether the login session exists if it is true</returns>
        public bool IsAuthorized()
        {
            // Throws if Init has not run, because _client stays null until then.
            return _client.IsAccountFileExist() && _client.IsAccountAccessTokenExist();
        }

        /// <summary>
        /// Platform dependent login page display
        /// </summary>
        /// <param name="redirectUri">Redirect URI used to acquire the authorization code</param>
        /// <param name="scope">Requested scope</param>
        /// <param name="codeChallenge">Code challenge</param>
        /// <param name="onRegistered">Callback with whether the authorization succeeded</param>
        /// <returns>Randomly generated state</returns>
        public string BrowserAuthorized(string redirectUri, string scope, string codeChallenge, Action<bool> onRegistered)
        {
            // OpenBrowserWindow hands RedirectUri to the session, so it must be set before the
            // flow starts.
            _browserAuthorizer.RedirectUri = redirectUri;
            
            _client.AuthCode(_browserAuthorizer, _ => onRegistered?.Invoke(true), _ => onRegistered?.Invoke(false))
                .GetTokenAsync();
            
            return _client.State;
        }

        /// <summary>
        /// Register the authorization code
        /// </summary>
        /// <param name="oauthCode">Authorization code</param>
        /// <param name="redirectUri">Redirect URI used to acquire the authorization code</param>
        /// <param name="codeVerifier">Code verifier used to acquire the authorization code</param>
        public void RegisterCode(string oauthCode, string redirectUri, string codeVerifier)
        {
            // Does nothing if no browser window has been opened yet, because the callback is still
            // null.
            _browserAuthorizer.OnRegisterCode?.Invoke(oauthCode);
        }

        /// <summary>
        /// Delete login session
        /// </summary>
        public void Logout()
        {
            _client.ReleaseAuthorizedAccount();
        }

        /// <summary>
        /// Create an authorized API connection
        /// </summary>
        /// <param name="requestPath">Called path</param>
        /// <param name="method">Type of HTTP method</param>
        /// <param name="param">Call parameters</param>
        /// <param name="headers">Additional headers</param>
        public IHttpConnection CreateAuthorizedHttpConnection(string requestPath, HTTPMethod method, IHttpParam param, Dictionary<string, string> headers)
        {
            return _client.ApiConnection(requestPath, param, headers);
        }

        public void OnCompleteBrowseAuthorize()
        {
        }

        /// <summary>
        /// Check if a login session exists, and if it exists, refreshes it by token and executes onAuthenticate.
        /// </summary>
        /// <param name="onExistAccountAuthSuccess">Callback when a session exists (or when refresh is successful)</param>
        /// <param name="onAuthError">Callback when a session exists, and when it fails to refresh with the token</param>
        public void AuthorizeWithExistAccount(Action<bool> onExistAccountAuthSuccess, Action<HttpRequestFailedException> onAuthError)
        {
            // Unlike the other members, this reports a missing Init through onAuthError instead of
            // throwing.
            if (_client == null)
            {
                onAuthError?.Invoke(new HttpRequestFailedException("Authentication is not initialized"));
                return;
            }

            try
            {
                // With no stored account there is nothing to refresh, so this reports false and
                // sends no request.
                if (!_client.IsAccountFileExist())
                {
                    onExistAccountAuthSuccess?.Invoke(false);
                    return;
                }

                // Update Access Token
                _client.RefreshCode(
                    _ => { onExistAccountAuthSuccess?.Invoke(true); },
                    error => { OnRequestFailed(error as HttpRequestFailedException ?? new HttpRequestFailedException(error.Message), onAuthError); }
                ).GetTokenAsync();
            }
            catch (Exception e) // auth failed
            {
                // Only exceptions thrown while starting the refresh land here, and the stored
                // session is dropped. Failures of the request itself go through OnRequestFailed.
                Logout();

                onAuthError?.Invoke(new HttpRequestFailedException(e.Message));
            }
        }

        /// <summary>
        /// Check if a login session exists, and if it exists, refreshes it by token and executes onAuthenticate.
        /// </summary>
        /// <param name="onExistAccountAuthSuccess">Callback when a session exists (or when refresh is successful)</param>
        /// <param name="onAuthError">Callback when a session exists, and when it fails to refresh with the token</param>
        public void RefreshExistAccountForce(Action<bool> onExistAccountAuthSuccess, Action<HttpRequestFailedException> onAuthError)
        {
            if (_client == null)
            {
                onAuthError?.Invoke(new HttpRequestFailedException("Authentication is not initialized"));
                return;
            }

            // Same flow as AuthorizeWithExistAccount, but it refreshes through ForceRefreshCode.
            try
            {
                if (!_client.IsAccountFileExist())
                {
                    onExistAccountAuthSuccess?.Invoke(false);
                    return;
                }

                // Update Access Token
                _client.ForceRefreshCode(
                    _ => { onExistAccountAuthSuccess?.Invoke(true); },
                    error => { OnRequestFailed(error as HttpRequestFailedException ?? new HttpRequestFailedException(error.Message), onAuthError); }
                ).GetTokenAsync();
            }
            catch (Exception e) // auth failed
            {
                Logout();

                onAuthError?.Invoke(new HttpRequestFailedException(e.Message));
            }
        }

        // the token was expired. so logout and callback
        private void OnRequestFailed(HttpRequestFailedException error, Action<HttpRequestFailedException> onAuthError)
        {
            // Only a 4xx reply means the server rejected the stored token, so only then is the
            // session deleted. Network failures (no Response) and 5xx replies keep it for a later
            // retry.
            if (error.Response != null && error.Response.StatusCode >= 400 && error.Response.StatusCode < 500)
            {
                Logout();
            }

            onAuthError?.Invoke(error);
        }
    }
}
