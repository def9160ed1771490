/*
 * Runs an API class written like the SDK's own against a loopback server whose handler plays the
 * token endpoint and the license endpoints. Each test writes an account file with an old access
 * token, builds a client over an HTTP driver bound to the engine's main context, and ticks the
 * engine loop until the success or error callback fires. The handler counts token requests and
 * accepts only the current valid bearer token. A stale token therefore forces one refresh and a
 * retry, while a bad refresh token or any other failure status must end in onError.
 */
using System;
using System.IO;
using System.Net;
using Caldatra.VroidSdk;
using Caldatra.VroidSdk.Api;
using Caldatra.VroidSdk.Api.DataModel;
using Caldatra.VroidSdk.Networking.Connections;
using Caldatra.VroidSdk.Networking.Drivers;
using Caldatra.VroidSdk.Oauth;
using Caldatra.VroidSdk.Unity.Environments;
using UnityEngine.StandIn;
using Xunit;

namespace Delta.Tests.P002
{
    /// <summary>An API class as the SDK's are written: read the envelope, refresh and retry on failure.</summary>
    sealed class LicenseApi : ApiBase
    {
        public LicenseApi(IApiRequestable client) : base(client) { }

        /// <summary>
        /// The response goes through the base class's envelope reading. On failure, the retry
        /// lambda re-runs the whole call with the same arguments, so after a refresh the new
        /// request carries the new token.
        /// </summary>
        public void GetLicense(string id, Action<DownloadLicense> onSuccess, Action<ApiErrorFormat> onError)
        {
            _client.ApiConnection($"/api/download_licenses/{id}", new HttpParam())
                .GetAsync(response => OnSuccessCallback(response, onSuccess, onError),
                    OnHttpRequestFailed(_ => GetLicense(id, onSuccess, onError), onError));
        }
    }

    [Collection("Engine")]
    public class ApiClientTests : EngineTest
    {
        const string CredentialJson = "{\"application_id\":\"app-id\",\"secret\":\"app-secret\",\"redirect_uri\":\"http://127.0.0.1\"}";
        /// <summary>
        /// The license fields sit under "data", and the timestamp carries a +09:00 offset that the
        /// first test expects converted to UTC.
        /// </summary>
        const string License = "{\"data\":{\"id\":\"lic-1\",\"character_model_version_id\":\"v-9\",\"expires_at\":\"2030-01-02T03:04:05+09:00\"}}";

        readonly LoopbackServer _server;
        readonly ISdkConfig _config;
        /// <summary>
        /// This is the token the license endpoint accepts, and it matches what a successful refresh
        /// returns. Setting it to null makes every license request answer 401.
        /// </summary>
        string _validToken = "new-token";
        /// <summary>
        /// Counts calls to the token endpoint, so the tests can prove how many refreshes happened.
        /// </summary>
        int _tokenRequests;

        public ApiClientTests()
        {
            _server = new LoopbackServer(Serve);
            _config = new LoopbackConfig(new DesktopConfig(CredentialJson), _server.Url);
        }

        public override void Dispose()
        {
            _server.Dispose();
            base.Dispose();
        }

        string Serve(ReceivedRequest request, HttpListenerResponse response)
        {
            switch (request.Path)
            {
                case "/oauth/token":
                    _tokenRequests++;
                    // Only refresh-1 is a valid grant. Any other refresh token, such as "revoked",
                    // gets 400 invalid_grant.
                    if (request.Form["refresh_token"] != "refresh-1")
                    {
                        response.StatusCode = 400;
                        return "{\"error\":\"invalid_grant\"}";
                    }
                    // created_at is stamped with the current time, so the new token is issued just
                    // now with a 3600-second lifetime.
                    return "{\"access_token\":\"new-token\",\"refresh_token\":\"refresh-2\",\"expires_in\":3600,\"created_at\":" +
                           DateTimeOffset.UtcNow.ToUnixTimeSeconds() + "}";
                case "/api/download_licenses/lic-1":
                    // A request with the old token gets 401 and an error envelope, which is what
                    // triggers refresh-and-retry.
                    if (request.Headers["Authorization"] == "Bearer " + _validToken) return License;
                    response.StatusCode = 401;
                    return "{\"error\":{\"code\":\"unauthorized\",\"message\":\"token expired\"}}";
                case "/api/download_licenses/broken":
                    response.StatusCode = 500;
                    return "{\"error\":{\"code\":\"internal\",\"message\":\"server broke\"}}";
                default:
                    response.StatusCode = 404;
                    // This body is not JSON, so it has no error envelope to read.
                    return "<html>not here</html>";
            }
        }

        Client SignedInClient(string refreshToken)
        {
            // The account file is written before the Client is built, so the client starts with
            // the old token and the refresh token under test.
            Directory.CreateDirectory(Path.GetDirectoryName(_config.AccountFilePath));
            File.WriteAllText(_config.AccountFilePath, new Account
            {
                AccessToken = "old-token", RefreshToken = refreshToken, ExpiresIn = 3600,
                CreatedAt = DateTimeOffset.UtcNow.ToUnixTimeSeconds()
            }.ToJson());
            return new Client(_config, new HttpClientDriver(MainContext));
        }

        (DownloadLicense, ApiErrorFormat) GetLicense(IApiRequestable client, string id)
        {
            DownloadLicense license = null;
            ApiErrorFormat error = null;
            new LicenseApi(client).GetLicense(id, l => license = l, e => error = e);
            // TickUntil runs engine frames so that callbacks posted to the main context can run.
            // False means neither callback fired in time.
            Assert.True(EngineLoop.TickUntil(() => license != null || error != null));
            return (license, error);
        }

        [Fact]
        public void Unauthorized_RefreshesTheTokens_AndTheRetryReadsTheEnvelope()
        {
            // Trace: old-token gets 401, refresh-1 is exchanged once for new-token and refresh-2,
            // and the retry succeeds and reads the envelope's data.
            var (license, error) = GetLicense(SignedInClient("refresh-1"), "lic-1");

            Assert.Null(error);
            Assert.Equal(1, _tokenRequests);
            Assert.Equal("lic-1", license.id);
            // FileName is expected to be the model version id, not the license id.
            Assert.Equal("v-9", license.FileName);
            // 03:04:05 at +09:00 is nine hours earlier in UTC, so 18:04:05 on the previous day.
            Assert.Equal(new DateTime(2030, 1, 1, 18, 4, 5, DateTimeKind.Utc), license.ExpiresAtDateTime());
            // The refreshed tokens must be written back to the account file.
            Assert.Contains("refresh-2", File.ReadAllText(_config.AccountFilePath));
        }

        [Fact]
        public void FailedRefresh_AndOtherFailures_GoToOnError()
        {
            var (_, refreshError) = GetLicense(SignedInClient("revoked"), "lic-1");
            Assert.NotNull(refreshError.message);
            // The revoked refresh token was tried exactly once, and its failure reached onError
            // with a message instead of looping.
            Assert.Equal(1, _tokenRequests);

            _validToken = null;
            // The token count stays at one through the next three calls, so this client never
            // refreshes. The 401's own error message reaches onError.
            var unauthorized = new UnAuthorizedClient(_config, new HttpClientDriver(MainContext));
            var (_, notSignedIn) = GetLicense(unauthorized, "lic-1");
            Assert.Equal("token expired", notSignedIn.message);
            var (_, serverError) = GetLicense(unauthorized, "broken");
            Assert.Equal("internal", serverError.code);
            Assert.Equal("server broke", serverError.message);
            var (_, notFound) = GetLicense(unauthorized, "missing");
            // With no error envelope, the test expects the error code to be the HTTP status
            // number.
            Assert.Equal("404", notFound.code);
            Assert.Equal(1, _tokenRequests);
        }
    }
}
