namespace Caldatra.VroidSdk.IO
{
    /// <summary>
    /// Deletes whole files by path.
    /// </summary>
    public interface IFileDelete
    {
        void Delete(string filePath);
    }
}
