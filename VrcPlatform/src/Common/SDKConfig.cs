/*
 * Settings passed to client Initialize; the offline client reads OfflineApiKey from here.
 */
namespace Vrc.Platform.Common
{
    public class SDKConfig
    {
        public string LocalStorage { get; set; }

        public string OnlineApiKey { get; set; }
        public string OfflineApiKey { get; set; }

        // use data factory flag
        public bool UseDataFactory { get; set; } = true;
    }
}
