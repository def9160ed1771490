/*
 * Checks the four platform configs built from one credential JSON: host URL, account file path,
 * manual-login flag and redirect URI. It also checks that an out-of-band redirect turns on manual
 * login only on platforms that read redirect_uri, that an environment variable overrides the host
 * for all four configs, and that truncated JSON throws.
 */
using System.IO;
using System.Runtime.Serialization;
using Caldatra.VroidSdk;
using Caldatra.VroidSdk.Unity.Environments;
using UnityEngine;
using Xunit;

namespace Delta.Tests.P002
{
    [Collection("Engine")]
    public class ConfigTests
    {
        const string Json = "{\"application_id\":\"app\",\"secret\":\"sec\",\"redirect_uri\":\"http://127.0.0.1\"," +
                            "\"android_url_scheme\":\"deltaapp://android\",\"ios_url_scheme\":\"deltaapp://ios\"}";

        /// <summary>
        /// A redirect URI equal to this value marks manual login.
        /// </summary>
        const string Oob = "urn:ietf:wg:oauth:2.0:oob";

        [Fact]
        public void PlatformConfigs_FromCredentialJson_GiveHostRedirectUriAndAccountFile()
        {
            var desktop = new DesktopConfig(Json);
            var configs = new ISdkConfig[] { desktop, new DefaultConfig(Json), new AndroidConfig(Json), new IosConfig(Json) };

            foreach (var config in configs)
            {
                Assert.StartsWith("https://", config.HttpHostUrl);
                Assert.Equal(Path.Combine(Application.persistentDataPath, "production_account"), config.AccountFilePath);
                Assert.False(config.IsManualLogin);
                Assert.Equal("app", config.Credential.ApplicationId);
            }
            // The desktop config adds a port to the loopback redirect, and repeated reads of the
            // property must agree.
            Assert.Matches(@"^http://127\.0\.0\.1:\d+$", desktop.RedirectUri);
            Assert.Equal(desktop.RedirectUri, desktop.RedirectUri);
            // The default config keeps redirect_uri as given, while Android and iOS take their own
            // url scheme fields.
            Assert.Equal("http://127.0.0.1", configs[1].RedirectUri);
            Assert.Equal("deltaapp://android", configs[2].RedirectUri);
            Assert.Equal("deltaapp://ios", configs[3].RedirectUri);
        }

        [Fact]
        public void OutOfBandRedirect_SwitchesToManualLogin_OnlyWhereThePlatformsOwnRedirectCarriesIt()
        {
            // Only redirect_uri changes here; the url scheme fields keep their values.
            var json = Json.Replace("http://127.0.0.1", Oob);

            var desktop = new DesktopConfig(json);
            var android = new AndroidConfig(json);

            Assert.True(desktop.IsManualLogin);
            Assert.Equal(Oob, desktop.RedirectUri);
            Assert.True(new DefaultConfig(json).IsManualLogin);
            // Android ignores redirect_uri, so the out-of-band value never reaches it and manual
            // login stays off.
            Assert.False(android.IsManualLogin);
            Assert.Equal("deltaapp://android", android.RedirectUri);
        }

        [Fact]
        public void HostSetting_PointsEveryConfigAtIt()
        {
            // The variable is process-wide, so the previous value is saved and restored in finally
            // even when an assertion fails.
            var previous = System.Environment.GetEnvironmentVariable("AVATAR_PLATFORM_HOST");
            System.Environment.SetEnvironmentVariable("AVATAR_PLATFORM_HOST", "http://127.0.0.1:8089");
            try
            {
                foreach (var config in new ISdkConfig[] { new DesktopConfig(Json), new DefaultConfig(Json), new AndroidConfig(Json), new IosConfig(Json) })
                {
                    Assert.Equal("http://127.0.0.1:8089", config.HttpHostUrl);
                }
            }
            finally
            {
                System.Environment.SetEnvironmentVariable("AVATAR_PLATFORM_HOST", previous);
            }
        }

        [Fact]
        public void MalformedCredentialJson_ThrowsSerializationException()
        {
            Assert.Throws<SerializationException>(() => new DesktopConfig("{\"application_id\":"));
        }
    }
}
