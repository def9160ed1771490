/*
 * Wraps CryptManager.StartDecrypt in an object the caller can poll. IsWaiting stays true until the
 * callback runs. After that, result holds the returned bytes, and IsSucceeded is false when they
 * came back null.
 */
using Delta.Network.WebRequest;

namespace Delta.Network.Master
{
    /// <summary>
    /// マスターデータの復号(CryptManager に任せる)。終わるまで IsWaiting が true
    /// </summary>
    public class DecryptTask
    {
        public bool IsWaiting { get; private set; } = true;

        public bool IsSucceeded { get; private set; }

        /// <summary>復号したデータ</summary>
        public byte[] result;

        public DecryptTask(CryptManager cryptManager, byte[] data)
        {
            cryptManager.StartDecrypt(data, decrypted =>
            {
                result = decrypted;
                IsSucceeded = decrypted != null;
                IsWaiting = false;
            });
        }
    }
}
