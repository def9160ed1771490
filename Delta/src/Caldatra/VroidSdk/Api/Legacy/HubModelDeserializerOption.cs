/*
 * Per-load settings for the legacy deserializers: fetch variant, cache size, timeout and cache
 * password.
 */
namespace Caldatra.VroidSdk.Api.Legacy
{
    public class HubModelDeserializerOption
    {
        public bool optimized = false;
        public uint MaxCacheCount = 10;
        public int DownloadTimeout = 300;
        public string CacheEncryptPassword = "";
    }
}
