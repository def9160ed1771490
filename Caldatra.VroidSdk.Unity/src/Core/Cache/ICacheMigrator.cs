namespace Caldatra.VroidSdk.Cache
{
    /// <summary>
    /// Moves an older cache's entries into the current storage of T.
    /// </summary>
    public interface ICacheMigrator<T>
    {
    }
}
