using Caldatra.VroidSdk.Api;

namespace Caldatra.VroidSdk
{
    /// <summary>
    /// Loader of the signed-in account's own models: keeps the config, the license-issuing API and
    /// the password of the encrypted model cache given at start.
    /// </summary>
    public static class ModelLoader
    {
        private static ISdkConfig s_config;
        private static IDownloadLicensePublishable s_api;
        private static string s_cacheEncryptPassword;

        public static void Initialize(ISdkConfig config, IDownloadLicensePublishable api, string cacheEncryptPassword)
        {
            s_config = config;
            s_api = api;
            s_cacheEncryptPassword = cacheEncryptPassword;
        }
    }
}
