/*
 * Signs a user in to the platform and keeps the result. AuthCode sends the browser to the
 * authorize page with a PKCE challenge, and the code that comes back is posted to the token
 * endpoint together with the verifier. RefreshCode and ForceRefreshCode post a refresh token
 * instead. Every token reply goes through RequestToken, which parses it into an Account, fills in
 * a missing refresh token or creation time, writes it to the account file and caches it in
 * _account. ApiConnection adds the bearer header from the cached account, or from the file when
 * nothing is cached.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using Caldatra.VroidSdk.Api;
using Caldatra.VroidSdk.Api.DataModel;
using Caldatra.VroidSdk.Networking;
using Caldatra.VroidSdk.Networking.Connections;
using Caldatra.VroidSdk.Networking.Drivers;
using Caldatra.VroidSdk.Oauth.DataModel;

namespace Caldatra.VroidSdk.Oauth
{
    /// <summary>
    /// OAuth 2.0 client of the platform: authorization code with PKCE through a browser, token
    /// refresh, the account file at ISdkConfig.AccountFilePath, and API connections carrying the
    /// access token.
    /// </summary>
    public sealed class Client : IApiRequestable
    {
        private const string AuthorizePath = "/oauth/authorize";
        private const string TokenPath = "/oauth/token";
        private const string Scope = "default";

        private readonly ISdkConfig _config;
        private readonly IHttpConnectionDriver _driver;
        /// <summary>
        /// The account cached by RefreshCode or SaveAccount. It is null before that and after
        /// ReleaseAuthorizedAccount, and readers then fall back to the account file.
        /// </summary>
        private Account _account;

        /// <summary>
        /// Random value sent with the authorization request; the browser checks that the reply
        /// carries it back.
        /// </summary>
        public string State { get; }

        public Client(ISdkConfig config, IHttpConnectionDriver driver)
        {
            _config = config;
            _driver = driver;
            // 32 random bytes give a 43-character base64url string. It is fixed for the life of
            // the client, so every sign-in from this instance sends the same value.
            State = RandomUrlSafeString(32);
        }

        public bool IsAccountFileExist()
        {
            return File.Exists(_config.AccountFilePath);
        }

        public bool IsAccountAccessTokenExist()
        {
            // Reading the file here does not fill the cache. An account with an empty or missing
            // access token gives false.
            var account = _account ?? (IsAccountFileExist() ? LoadAccount() : null);
            return !string.IsNullOrEmpty(account?.AccessToken);
        }

        /// <summary>
        /// Opens the sign-in page through the browser; the code it hands back is exchanged for
        /// tokens, which are stored in the account file.
        /// </summary>
        public TokenRequest AuthCode(IBrowserControllable browser, Action<Account> onSuccess, Action<Exception> onError)
        {
            return new TokenRequest(() =>
            {
                // 64 bytes give an 86-character verifier, within the 43 to 128 characters PKCE
                // allows. A new verifier is made for each sign-in.
                var codeVerifier = RandomUrlSafeString(64);
                var redirectUri = _config.RedirectUri;
                // Only values that can contain reserved characters are escaped; the scope and the
                // base64url challenge are already URL-safe.
                var url = new HttpUrl(_config.HttpHostUrl, AuthorizePath).FullPathUrl
                          + "?response_type=code"
                          + "&client_id=" + Uri.EscapeDataString(_config.Credential.ApplicationId)
                          + "&redirect_uri=" + Uri.EscapeDataString(redirectUri)
                          + "&scope=" + Scope
                          + "&state=" + Uri.EscapeDataString(State)
                          + "&code_challenge=" + CodeChallenge(codeVerifier)
                          + "&code_challenge_method=S256";

                // The token request sends the same redirectUri as this URL, so it is captured once
                // above for both.
                browser.OpenBrowserWindow(url, code =>
                {
                    var param = new HttpParam();
                    param.AddField("grant_type", "authorization_code");
                    param.AddField("code", code);
                    param.AddField("redirect_uri", redirectUri);
                    param.AddField("code_verifier", codeVerifier);
                    RequestToken(param, null, account =>
                    {
                        // The browser is cleaned up on every outcome before the caller's callback
                        // runs.
                        browser.CleanUp();
                        onSuccess?.Invoke(account);
                    }, error =>
                    {
                        browser.CleanUp();
                        onError?.Invoke(error);
                    });
                }, error =>
                {
                    browser.CleanUp();
                    onError?.Invoke(error);
                });
            });
        }

        /// <summary>
        /// Gives the stored account, refreshing its tokens first when the access token has expired.
        /// </summary>
        public TokenRequest RefreshCode(Action<Account> onSuccess, Action<Exception> onError)
        {
            return new TokenRequest(() =>
            {
                // A missing or unreadable account file throws here, out of the action, rather than
                // through onError.
                var account = LoadAccount();
                if (!account.IsExpired(DateTimeOffset.UtcNow))
                {
                    // A still-valid account is only cached; the file is not rewritten.
                    _account = account;
                    onSuccess?.Invoke(account);
                    return;
                }

                Refresh(account, onSuccess, onError);
            });
        }

        /// <summary>
        /// Refreshes the stored account's tokens whether or not the access token has expired.
        /// </summary>
        public TokenRequest ForceRefreshCode(Action<Account> onSuccess, Action<Exception> onError)
        {
            return new TokenRequest(() => Refresh(LoadAccount(), onSuccess, onError));
        }

        /// <summary>
        /// Forgets the signed-in account and deletes its file.
        /// </summary>
        public void ReleaseAuthorizedAccount()
        {
            // The cache is cleared first, so ApiConnection stops sending the token even if
            // deleting the file throws.
            _account = null;
            if (IsAccountFileExist())
            {
                File.Delete(_config.AccountFilePath);
            }
        }

        /// <summary>
        /// A connection to requestPath on the platform host, sending the access token of the
        /// signed-in account (if any) as a bearer token.
        /// </summary>
        public IHttpConnection ApiConnection(string requestPath, IHttpParam param = null,
            Dictionary<string, string> headers = null, long timeout = 30)
        {
            // Copied so that the caller's dictionary never receives the Authorization header. A
            // caller's own Authorization entry is overwritten whenever a token exists.
            var allHeaders = headers != null ? new Dictionary<string, string>(headers) : new Dictionary<string, string>();
            var account = _account ?? (IsAccountFileExist() ? LoadAccount() : null);
            if (!string.IsNullOrEmpty(account?.AccessToken))
            {
                allHeaders["Authorization"] = "Bearer " + account.AccessToken;
            }

            // Nothing is sent here; the caller chooses the verb on the returned connection.
            var connection = _driver.Create(new HttpUrl(_config.HttpHostUrl, requestPath), new HttpHeader(allHeaders), timeout);
            connection.Param = param;
            return connection;
        }

        private void Refresh(Account account, Action<Account> onSuccess, Action<Exception> onError)
        {
            var param = new HttpParam();
            param.AddField("grant_type", "refresh_token");
            param.AddField("refresh_token", account.RefreshToken);
            // A server may keep the refresh token and send only a new access token.
            RequestToken(param, account.RefreshToken, onSuccess, onError);
        }

        private void RequestToken(HttpParam param, string previousRefreshToken, Action<Account> onSuccess,
            Action<Exception> onError)
        {
            // The credential is added to every token request, so callers of RequestToken set only
            // the grant-specific fields.
            param.AddField("client_id", _config.Credential.ApplicationId);
            param.AddField("client_secret", _config.Credential.Secret);

            // Uses the driver's default timeout and no extra headers; as a POST, the parameters go
            // as a form body.
            var connection = _driver.Create(new HttpUrl(_config.HttpHostUrl, TokenPath));
            connection.Param = param;
            connection.PostAsync(response =>
            {
                Account account;
                try
                {
                    account = Account.FromJson(response.Text);
                    // On refresh, a reply without a refresh token keeps the previous one. On the
                    // authorization-code path the previous one is null, so the field stays empty.
                    if (string.IsNullOrEmpty(account.RefreshToken))
                    {
                        account.RefreshToken = previousRefreshToken;
                    }
                    // A CreatedAt of 0 is replaced by the current Unix time in seconds.
                    if (account.CreatedAt == 0)
                    {
                        account.CreatedAt = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
                    }
                    // Parse and file errors go to onError, and onSuccess receives the account only
                    // after it has been saved and cached.
                    SaveAccount(account);
                }
                catch (Exception e)
                {
                    onError?.Invoke(e);
                    return;
                }

                // Called outside the try, so an exception thrown by onSuccess is not reported
                // through onError.
                onSuccess?.Invoke(account);
            }, error => onError?.Invoke(error));
        }

        private Account LoadAccount()
        {
            return Account.FromJson(File.ReadAllText(_config.AccountFilePath, Encoding.UTF8));
        }

        private void SaveAccount(Account account)
        {
            // A bare file name has no directory part, so nothing is created and the file is
            // written relative to the working directory.
            var directory = Path.GetDirectoryName(_config.AccountFilePath);
            if (!string.IsNullOrEmpty(directory))
            {
                Directory.CreateDirectory(directory);
            }
            File.WriteAllText(_config.AccountFilePath, account.ToJson(), Encoding.UTF8);
            // Cached only after the write has succeeded.
            _account = account;
        }

        private static string CodeChallenge(string codeVerifier)
        {
            using (var sha = SHA256.Create())
            {
                // The S256 challenge is the base64url of the SHA-256 of the verifier's ASCII
                // bytes: 43 characters for the 32-byte hash.
                return Base64Url(sha.ComputeHash(Encoding.ASCII.GetBytes(codeVerifier)));
            }
        }

        private static string RandomUrlSafeString(int byteCount)
        {
            var bytes = new byte[byteCount];
            using (var random = RandomNumberGenerator.Create())
            {
                // Cryptographic random bytes, because the state and the verifier must not be
                // guessable.
                random.GetBytes(bytes);
            }
            return Base64Url(bytes);
        }

        private static string Base64Url(byte[] bytes)
        {
            // Base64url without padding: 16 bytes make 24 base64 characters ending in two '=',
            // which are trimmed to 22, and '+' and '/' become '-' and '_'.
            return Convert.ToBase64String(bytes).TrimEnd('=').Replace('+', '-').Replace('/', '_');
        }
    }
}
