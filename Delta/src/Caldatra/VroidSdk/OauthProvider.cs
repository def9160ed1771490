/*
 * Factory helpers: OauthProvider builds OAuth clients and desktop SDK configs, and BrowserProvider
 * chooses how the login page is shown based on the config.
 */
using System.Threading;
using Caldatra.VroidSdk.Browser;
using Caldatra.VroidSdk.Networking.Drivers;
using Caldatra.VroidSdk.Oauth;
using Caldatra.VroidSdk.Unity.Environments;
using UnityEngine;

namespace Caldatra.VroidSdk
{
    /// <summary>
    /// Oauth認証機能を提供します
    /// </summary>
    public static class OauthProvider
    {
        /// <summary>
        /// OauthClientを生成します
        /// </summary>
        public static Client CreateOauthClient(ISdkConfig config, IHttpConnectionDriver driver)
        {
            return new Client(config, driver);
        }

        /// <inheritdoc cref="CreateOauthClient(ISdkConfig,Caldatra.VroidSdk.Networking.Drivers.IHttpConnectionDriver)"/>
        public static Client CreateOauthClient(ISdkConfig config, SynchronizationContext context)
        {
            // Wraps the context in an HttpClientDriver and delegates to the driver overload.
            return CreateOauthClient(config, new HttpClientDriver(context));
        }

        public static ISdkConfig CreateSdkConfig(string json)
        {
            // Parses the JSON into a DesktopConfig.
            return new DesktopConfig(json);
        }
    }

    public static class BrowserProvider
    {
        /// <summary>
        ///　ブラウザを生成します
        /// </summary>
        public static IManualCodeRegistrable Create(Client client, ISdkConfig config)
        {
            // Manual login gets a DefaultBrowser; otherwise a WindowsDesktopBrowser is given the
            // client's state and the redirect URI.
            if (config.IsManualLogin)
            {
                return new DefaultBrowser();
            }

            var state = client.State;
            return new WindowsDesktopBrowser(state, config.RedirectUri);
        }
    }
}
