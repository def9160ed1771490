using Caldatra.VroidSdk.Cache.DataModel;
using Caldatra.VroidSdk.Cache.Legacy;
using Caldatra.VroidSdk.IO;
using Caldatra.VroidSdk.Logger;

namespace Caldatra.VroidSdk.Cache.Migrate
{
    /// <summary>
    /// 一時3Dモデルキャッシュのレガシーモデル -> 現行モデルへのマイグレーター
    /// </summary>
    public class LegacyMultiplayCacheMigrator : ICacheMigrator<CachedModelData>
    {
    }
}
