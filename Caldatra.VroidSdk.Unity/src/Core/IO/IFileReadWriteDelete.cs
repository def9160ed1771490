/*
 * Combines whole-file reading, writing and deletion by path in one interface.
 */
namespace Caldatra.VroidSdk.IO
{
    public interface IFileReadWriteDelete : IFileReadWrite, IFileDelete
    {
    }
}
