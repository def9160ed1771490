namespace Caldatra.VroidSdk.IO
{
    /// <summary>
    /// Reads and writes whole files by path.
    /// </summary>
    public interface IFileReadWrite
    {
        byte[] Load(string filePath);
        bool IsFileExist(string filePath);
        void Save(string filePath, byte[] data);
    }
}
