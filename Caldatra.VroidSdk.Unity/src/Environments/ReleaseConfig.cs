/*
 * Four SDK configurations, for Android, iOS, desktop and a general case (DefaultConfig), each
 * built from a Credential or its JSON. They share the host, an environment variable that can
 * override it, the "production" symbol prefix, the base directory and an account file under
 * Unity's persistent data path. They differ in which credential field they use as the redirect
 * URI. When that field equals the out-of-band URN, the config is in manual login mode and returns
 * the URN itself. The desktop variant adds a loopback port to the redirect URI, chosen the first
 * time it is read.
 */
using System.IO;
using Caldatra.VroidSdk.Oauth.DataModel;
using UnityEngine;

namespace Caldatra.VroidSdk.Unity.Environments
{
    public sealed class AndroidConfig : ISdkConfig
    {
        /// <summary>
        /// The standard OAuth out-of-band redirect value; a credential field equal to it puts this
        /// config into manual login.
        /// </summary>
        private const string _manualLoginCode = "urn:ietf:wg:oauth:2.0:oob";

        /// <summary>
        /// The variable is read on every access, so a host set later still takes effect; if it is
        /// unset, the public hub URL is used.
        /// </summary>
        public string HttpHostUrl =>
            System.Environment.GetEnvironmentVariable("AVATAR_PLATFORM_HOST") ?? "https://hub.vroid.com";

        public string SymbolPrefix =>
            "production";

        public string BaseDirectoryName =>
            "vroid_sdk";

        /// <summary>
        /// Android uses AndroidUrlScheme both for the manual-login check and as the redirect URI.
        /// </summary>
        public string RedirectUri => IsManualLogin
            ? _manualLoginCode
            : Credential.AndroidUrlScheme;

        /// <summary>
        /// For example, a persistent data path of &lt;data&gt; gives
        /// &lt;data&gt;/production_account.
        /// </summary>
        public string AccountFilePath =>
            Path.Combine(Application.persistentDataPath, $"{SymbolPrefix}_account");

        public Credential Credential { get; }

        public bool IsManualLogin { get; }

        public AndroidConfig(string json) : this(Credential.FromJson(json))
        {
        }

        public AndroidConfig(Credential credential)
        {
            Credential = credential;
            // Manual login is fixed once at construction; changing the credential's field
            // afterwards does not change the mode.
            IsManualLogin = credential.AndroidUrlScheme == _manualLoginCode;
        }
    }

    public sealed class DefaultConfig : ISdkConfig
    {
        private const string _manualLoginCode = "urn:ietf:wg:oauth:2.0:oob";

        public string HttpHostUrl =>
            System.Environment.GetEnvironmentVariable("AVATAR_PLATFORM_HOST") ?? "https://hub.vroid.com";

        public string SymbolPrefix =>
            "production";

        public string BaseDirectoryName =>
            "vroid_sdk";

        public string RedirectUri => IsManualLogin
            ? _manualLoginCode
            : Credential.RedirectUri;

        public string AccountFilePath =>
            Path.Combine(Application.persistentDataPath, $"{SymbolPrefix}_account");

        public Credential Credential { get; }
        
        public bool IsManualLogin { get; }

        public DefaultConfig(string json) : this(Credential.FromJson(json))
        {
        }

        public DefaultConfig(Credential credential)
        {
            Credential = credential;
            // The general config uses the credential's RedirectUri unchanged, so it is both the
            // manual-login test and the returned value.
            IsManualLogin = credential.RedirectUri == _manualLoginCode;
        }
    }

    public sealed class DesktopConfig : ISdkConfig
    {
        /// <summary>
        /// The cached port stays null until RedirectUri is first read outside manual login; after
        /// that, every read reuses the same port.
        /// </summary>
        private int? _port;

        private const string _manualLoginCode = "urn:ietf:wg:oauth:2.0:oob";

        public string HttpHostUrl =>
            System.Environment.GetEnvironmentVariable("AVATAR_PLATFORM_HOST") ?? "https://hub.vroid.com";

        public string SymbolPrefix =>
            "production";

        public string BaseDirectoryName =>
            "vroid_sdk";

        public string RedirectUri => IsManualLogin
            ? _manualLoginCode
            : $"{Credential.RedirectUri}:{_port ?? (_port = GetRandomUnusedPort())}";

        public string AccountFilePath =>
            Path.Combine(Application.persistentDataPath, $"{SymbolPrefix}_account");
        
        public Credential Credential { get; }
        
        public bool IsManualLogin { get; }

        public DesktopConfig(string json) : this(Credential.FromJson(json))
        {
        }
        
        public DesktopConfig(Credential credential)
        {
            Credential = credential;
            IsManualLogin = credential.RedirectUri == _manualLoginCode;
        }

        /// <summary>
        /// Binds a listener to loopback port 0 so the OS assigns a free port, reads that port, then
        /// stops the listener, so the port is not held after this returns.
        /// </summary>
        private static int GetRandomUnusedPort()
        {
            var listener = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
            listener.Start();
            var port = ((System.Net.IPEndPoint) listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }
    }

    public sealed class IosConfig : ISdkConfig
    {
        private const string _manualLoginCode = "urn:ietf:wg:oauth:2.0:oob";

        public string HttpHostUrl =>
            System.Environment.GetEnvironmentVariable("AVATAR_PLATFORM_HOST") ?? "https://hub.vroid.com";

        public string SymbolPrefix =>
            "production";

        public string BaseDirectoryName =>
            "vroid_sdk";
        public string RedirectUri => IsManualLogin
            ? _manualLoginCode
            : Credential.IosUrlScheme;

        public string AccountFilePath =>
            Path.Combine(Application.persistentDataPath, $"{SymbolPrefix}_account");
        
        public Credential Credential { get; }
        
        public bool IsManualLogin { get; }

        public IosConfig(string json) : this(Credential.FromJson(json))
        {
        }
        
        public IosConfig(Credential credential)
        {
            Credential = credential;
            // iOS uses IosUrlScheme both for the manual-login check and as the redirect URI.
            IsManualLogin = credential.IosUrlScheme == _manualLoginCode;
        }
    }
}
