using Caldatra.VroidSdk.Cache.DataModel;

namespace Caldatra.VroidSdk.Cache.Migrate
{
    /// <summary>
    /// Migrator of the legacy character model cache to the current model.
    /// </summary>
    public class LegacyCacheMigrator : ICacheMigrator<CachedModelData>
    {
    }
}
