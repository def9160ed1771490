using Delta.Network.WebRequest;

namespace Delta.Network.Master
{
    /// <summary>
    /// マスターデータの復号。終わるまで IsWaiting が true、失敗したら IsSucceeded が false
    /// </summary>
    public class DecryptTask : FileTask
    {
        public bool IsWaiting { get; private set; } = true;

        public bool IsSucceeded { get; private set; }

        /// <summary>復号したデータ</summary>
        public byte[] result;

        public DecryptTask(CryptManager cryptManager, byte[] data)
        {
            Run(() => cryptManager.Decrypt(data), decrypted =>
            {
                result = decrypted;
                IsSucceeded = decrypted != null;
                IsWaiting = false;
            });
        }
    }
}
