// Holds a plain stand-in for the platform's OAuth sign-in service (Serve below), answering on a loopback HttpListener.
using System;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using Caldatra.VroidSdk;
using Caldatra.VroidSdk.Api.DataModel;
using Caldatra.VroidSdk.Networking;
using Caldatra.VroidSdk.Oauth.DataModel;
using Caldatra.VroidSdk.Unity.Environments;
using Caldatra.VroidSdk.Unity.Oauth.Legacy;
using UnityEngine.StandIn;
using Xunit;

namespace Delta.Tests.P002
{
    /// <summary>The platform's config with its host pointed at the test's loopback server.</summary>
    sealed class LoopbackConfig : ISdkConfig
    {
        /// <summary>
        /// Every member except HttpHostUrl forwards to this wrapped config, so the redirect URI,
        /// credential and account file path stay the desktop ones while requests go to the loopback
        /// host.
        /// </summary>
        readonly ISdkConfig _inner;

        public LoopbackConfig(ISdkConfig inner, string host)
        {
            _inner = inner;
            HttpHostUrl = host;
        }

        public string HttpHostUrl { get; }
        public string SymbolPrefix => _inner.SymbolPrefix;
        public string BaseDirectoryName => _inner.BaseDirectoryName;
        public string RedirectUri => _inner.RedirectUri;
        public string AccountFilePath => _inner.AccountFilePath;
        public Credential Credential => _inner.Credential;
        public bool IsManualLogin => _inner.IsManualLogin;
    }

    /// <summary>The test's browser: remembers the page it was asked to open.</summary>
    sealed class RecordingSession : IAuthenticateSession
    {
        /// <summary>
        /// Set by OpenURL when the SDK starts a browser sign-in; SignInInBrowser requests this URL,
        /// so a sign-in must be started before it is read.
        /// </summary>
        public string OpenedUrl;
        /// <summary>
        /// Counts CleanUp calls; the sign-in tests expect exactly one per sign-in, whether the
        /// sign-in succeeds or is rejected.
        /// </summary>
        public int CleanUps;
        public void OpenURL(string url, string urlScheme) { OpenedUrl = url; }
        public void CleanUp() { CleanUps++; }
    }

    /// <summary>
    /// xUnit runs the tests of one collection one after another, which matters here because the
    /// authentication instance below is shared and re-initialized by every test.
    /// </summary>
    [Collection("Engine")]
    public class LegacyAuthenticationTests : EngineTest
    {
        /// <summary>
        /// The application id and secret here are the only client_id and client_secret that the
        /// token branch of Serve accepts.
        /// </summary>
        const string CredentialJson = "{\"application_id\":\"app-id\",\"secret\":\"app-secret\",\"redirect_uri\":\"http://127.0.0.1\"}";

        readonly LoopbackServer _server;
        readonly LoopbackConfig _config;
        readonly RecordingSession _session = new RecordingSession();
        /// <summary>
        /// Authentication.Instance is one shared object; xUnit builds a new test class per test, so
        /// the constructor re-runs Init with this test's session and config each time.
        /// </summary>
        readonly IAuthentication _auth = Authentication.Instance;

        // The sign-in service's state: what the stand-in issued and accepts.
        string _issuedCode, _challenge, _redirectUri;
        /// <summary>
        /// Tokens the handler treats as current; WriteAccountFile saves them, and each refresh
        /// grant replaces them with names suffixed by the token request count, so the first refresh
        /// in a test gives access-1 and refresh-1.
        /// </summary>
        string _accessToken = "access-0", _refreshToken = "refresh-0";
        /// <summary>
        /// Sent as expires_in in every successful token reply.
        /// </summary>
        long _expiresIn = 3600;
        /// <summary>
        /// Counted on every POST to the token path before any check, so rejected requests are
        /// counted too.
        /// </summary>
        int _tokenRequests;
        /// <summary>
        /// When set, every token request gets 401 with invalid_grant, for both grant types.
        /// </summary>
        bool _rejectTokens;

        /// <summary>
        /// The server is created first because its URL becomes the config's host; Init comes last
        /// so the SDK gets both the recording session and the redirected config.
        /// </summary>
        public LegacyAuthenticationTests()
        {
            _server = new LoopbackServer(Serve);
            _config = new LoopbackConfig(new DesktopConfig(CredentialJson), _server.Url);
            _auth.Init(new AuthenticateMetaData(_session, _config));
        }

        public override void Dispose()
        {
            // The listener is closed before the base class's teardown runs.
            _server.Dispose();
            base.Dispose();
        }

        /// <summary>Plain stand-in for the platform's sign-in service (authorization code with PKCE, refresh).</summary>
        string Serve(ReceivedRequest request, HttpListenerResponse response)
        {
            // Authorize step: stores the PKCE challenge and redirect URI the SDK sent, issues a
            // fresh code, and answers 302 back to the redirect URI with the code and the escaped
            // state echoed; returning null sends no body.
            if (request.Path == "/oauth/authorize")
            {
                var query = ReceivedRequest.ParseQuery(request.Query);
                // A new code is issued per authorize call, so a code from an earlier sign-in no
                // longer matches the check in the token branch.
                _issuedCode = "code-" + Guid.NewGuid().ToString("N");
                _challenge = query["code_challenge"];
                _redirectUri = query["redirect_uri"];
                response.StatusCode = 302;
                response.RedirectLocation = $"{_redirectUri}/?code={_issuedCode}&state={Uri.EscapeDataString(query["state"])}";
                return null;
            }
            if (request.Path == "/oauth/token")
            {
                _tokenRequests++;
                var form = request.Form;
                // A request starts as valid only if rejection is off and the client id and secret
                // match CredentialJson; each grant check below can only narrow that result through
                // &=.
                var ok = !_rejectTokens && form["client_id"] == "app-id" && form["client_secret"] == "app-secret";
                if (form["grant_type"] == "authorization_code")
                {
                    // The code grant must return the issued code and the same redirect URI, and
                    // its code_verifier must hash through Challenge to the stored challenge, which
                    // ties the token request to the browser step.
                    ok &= form["code"] == _issuedCode && form["redirect_uri"] == _redirectUri
                          && Challenge(form["code_verifier"]) == _challenge;
                }
                else
                {
                    // Any other grant must be refresh_token and carry the current refresh token.
                    ok &= form["grant_type"] == "refresh_token" && form["refresh_token"] == _refreshToken;
                    // The new names use the running request count; once they are set, the previous
                    // access token fails the Bearer check below.
                    _accessToken = "access-" + _tokenRequests;
                    _refreshToken = "refresh-" + _tokenRequests;
                }
                if (!ok)
                {
                    // 401 is the status the rejection tests later read back from the exception's
                    // response.
                    response.StatusCode = 401;
                    return "{\"error\":\"invalid_grant\"}";
                }
                // Doubled braces are literal JSON braces in the interpolated string; expires_in is
                // written as a bare number.
                return $"{{\"access_token\":\"{_accessToken}\",\"refresh_token\":\"{_refreshToken}\",\"token_type\":\"Bearer\",\"expires_in\":{_expiresIn}}}";
            }
            // Every other path is treated as an API call and needs exactly "Bearer " followed by
            // the current access token.
            if (request.Headers["Authorization"] != "Bearer " + _accessToken)
            {
                response.StatusCode = 401;
                return "{\"error\":\"unauthorized\"}";
            }
            return "{\"data\":{\"name\":\"tester\"}}";
        }

        /// <summary>
        /// Computes the S256 PKCE challenge by taking SHA-256 of the ASCII verifier,
        /// base64-encoding it and making it URL-safe. The 32-byte hash encodes to 44 characters
        /// ending in one '=', which is trimmed to 43, and any '+' or '/' becomes '-' or '_'.
        /// </summary>
        static string Challenge(string verifier)
        {
            using (var sha = SHA256.Create())
            {
                return Convert.ToBase64String(sha.ComputeHash(Encoding.ASCII.GetBytes(verifier)))
                    .TrimEnd('=').Replace('+', '-').Replace('/', '_');
            }
        }

        /// <summary>Plays the browser: opens the sign-in page and reads the code it redirects with.</summary>
        (string code, string state) SignInInBrowser()
        {
            // Requests the sign-in URL the SDK handed to the session, which reaches the authorize
            // branch of Serve.
            var request = (HttpWebRequest) WebRequest.Create(_session.OpenedUrl);
            // Redirects are not followed, so the 302 comes back here, and the code and state are
            // read from its Location header without contacting the redirect URI.
            request.AllowAutoRedirect = false;
            using (var response = (HttpWebResponse) request.GetResponse())
            {
                // Uri.Query keeps the leading '?', which ParseQuery trims.
                var back = ReceivedRequest.ParseQuery(new Uri(response.Headers["Location"]).Query);
                return (back["code"], back["state"]);
            }
        }

        /// <summary>
        /// Runs a full code sign-in and returns the value the SDK passed to its callback; the tests
        /// expect true on success and false when tokens are rejected.
        /// </summary>
        bool? SignIn()
        {
            bool? registered = null;
            // BrowserAuthorized opens the sign-in page through the session and returns the state
            // value that the authorize redirect must echo.
            var state = _auth.BrowserAuthorized(_config.RedirectUri, "default", null, ok => registered = ok);
            var (code, returnedState) = SignInInBrowser();
            Assert.Equal(state, returnedState);
            // The token exchange finishes asynchronously, so the callback is awaited by ticking
            // the engine loop.
            _auth.RegisterCode(code, _config.RedirectUri, null);
            Assert.True(EngineLoop.TickUntil(() => registered != null));
            return registered;
        }

        /// <summary>
        /// Saves an account with the current tokens and a creation time of now; the tests use
        /// expiresIn 0 for an account that is already expired and 3600 for one that is still valid.
        /// </summary>
        void WriteAccountFile(long expiresIn)
        {
            var account = new Account
            {
                AccessToken = _accessToken, RefreshToken = _refreshToken, TokenType = "Bearer",
                ExpiresIn = expiresIn, CreatedAt = DateTimeOffset.UtcNow.ToUnixTimeSeconds(),
            };
            // File.WriteAllText does not create missing directories.
            Directory.CreateDirectory(Path.GetDirectoryName(_config.AccountFilePath));
            File.WriteAllText(_config.AccountFilePath, account.ToJson());
        }

        [Fact]
        public void BrowserSignIn_KeepsAccount_CallsApi_ReauthorizesAndLogsOut()
        {
            Assert.False(_auth.IsAuthorized());

            Assert.True(SignIn());
            Assert.True(_auth.IsAuthorized());
            Assert.True(File.Exists(_config.AccountFilePath));
            // The session is cleaned up once when the sign-in finishes.
            Assert.Equal(1, _session.CleanUps);

            IHttpResponse api = null;
            // This path reaches the API branch of Serve, which answers with the data body only
            // when the saved access token is sent as a Bearer header.
            _auth.CreateAuthorizedHttpConnection("/api/account", HTTPMethod.Get, null, null)
                .GetAsync(r => api = r, e => throw e);
            Assert.True(EngineLoop.TickUntil(() => api != null));
            Assert.Equal("{\"data\":{\"name\":\"tester\"}}", api.Text);

            bool? reauthorized = null;
            _auth.AuthorizeWithExistAccount(ok => reauthorized = ok, e => throw e);
            Assert.True(EngineLoop.TickUntil(() => reauthorized != null));
            Assert.True(reauthorized);

            // Logging out clears the authorized state and deletes the saved account file.
            _auth.Logout();
            Assert.False(_auth.IsAuthorized());
            Assert.False(File.Exists(_config.AccountFilePath));
        }

        /// <summary>
        /// Rows: an account valid for an hour is used as saved with no token request; one with
        /// expiresIn 0 is refreshed once; a forced refresh requests new tokens even for a valid
        /// account. A refresh is the test's first token request, so the file then holds access-1.
        /// </summary>
        [Theory]
        [InlineData(3600, false, false)]
        [InlineData(0, false, true)]
        [InlineData(3600, true, true)]
        public void ExistingAccount_IsRefreshedWhenExpiredOrForced(long expiresIn, bool force, bool refreshed)
        {
            WriteAccountFile(expiresIn);
            bool? result = null;
            HttpRequestFailedException error = null;
            if (force) _auth.RefreshExistAccountForce(ok => result = ok, e => error = e);
            else _auth.AuthorizeWithExistAccount(ok => result = ok, e => error = e);

            Assert.True(EngineLoop.TickUntil(() => result != null || error != null));
            Assert.Null(error);
            Assert.True(result);
            Assert.Equal(refreshed ? 1 : 0, _tokenRequests);
            // The refreshed tokens are written back to the account file.
            Assert.Contains(refreshed ? "access-1" : "access-0", File.ReadAllText(_config.AccountFilePath));
        }

        [Fact]
        public void NoAccountFile_ReportsNotAuthorizedWithoutRequest()
        {
            // Without a saved account, the callback runs before AuthorizeWithExistAccount returns,
            // so the result is checked without ticking the loop, and the server sees no request.
            bool? result = null;
            _auth.AuthorizeWithExistAccount(ok => result = ok, e => throw e);

            Assert.False(result);
            Assert.False(_auth.IsAuthorized());
            Assert.Empty(_server.Requests);
        }

        [Fact]
        public void RejectedTokens_ReportFailure()
        {
            _rejectTokens = true;

            // A rejected code exchange reports false, saves no account, and still cleans up the
            // session once.
            Assert.False(SignIn());
            Assert.False(File.Exists(_config.AccountFilePath));
            Assert.Equal(1, _session.CleanUps);

            // An expired account forces a refresh, which the server also rejects; the failure
            // reaches the error callback with the status in its message.
            WriteAccountFile(0);
            HttpRequestFailedException error = null;
            _auth.AuthorizeWithExistAccount(ok => throw new Exception("no success expected"), e => error = e);
            Assert.True(EngineLoop.TickUntil(() => error != null));
            Assert.Contains("401", error.Message);
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void RejectedRefresh_KeepsTheReplyAndDropsTheStaleSession(bool force)
        {
            // Whether the refresh is forced or caused by expiry, a rejected refresh must carry the
            // 401 reply on the exception and remove the saved account.
            WriteAccountFile(0);
            _rejectTokens = true;
            HttpRequestFailedException error = null;
            if (force) _auth.RefreshExistAccountForce(ok => throw new Exception("no success expected"), e => error = e);
            else _auth.AuthorizeWithExistAccount(ok => throw new Exception("no success expected"), e => error = e);

            Assert.True(EngineLoop.TickUntil(() => error != null));
            Assert.Equal(401, error.Response?.StatusCode);
            Assert.False(File.Exists(_config.AccountFilePath));
        }
    }
}
