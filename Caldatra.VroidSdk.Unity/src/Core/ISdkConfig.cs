using Caldatra.VroidSdk.Oauth.DataModel;

namespace Caldatra.VroidSdk
{
    /// <summary>
    /// Where the SDK talks to and keeps its files: the platform host, the OAuth redirect target
    /// and the account file, with the credential they come from.
    /// </summary>
    public interface ISdkConfig
    {
        string HttpHostUrl { get; }
        string SymbolPrefix { get; }
        string BaseDirectoryName { get; }
        string RedirectUri { get; }
        string AccountFilePath { get; }
        Credential Credential { get; }
        bool IsManualLogin { get; }
    }
}
