/*
 * Fetches the decryption key for an encrypted binary by posting a CryptKeyContainer form to
 * binary/crypt_key.
 */
using System.Threading.Tasks;
using Delta.Network.Container;

namespace Delta.Network.WebRequest
{
    /// <summary>
    /// 暗号化されたバイナリの鍵のダウンロード(binary/crypt_key)。CryptKeyContainer のフォームを送る
    /// </summary>
    public static class CryptKeyDownloadManager
    {
        public const string API = "binary/crypt_key";

        /// <param name="data">CryptKeyContainer.GetRequestData のフォーム</param>
        /// <param name="timeout">タイムアウト(秒)</param>
        /// <returns>鍵(失敗なら null)</returns>
        public static Task<byte[]> StartRequest(BaseRequestData data, int timeout)
        {
            // Reuses BinaryDownloadManager.Send with no loader, so the key download shows no
            // progress and runs outside WebRequestManager's queue.
            return BinaryDownloadManager.Send(API, data, timeout, null);
        }
    }
}
