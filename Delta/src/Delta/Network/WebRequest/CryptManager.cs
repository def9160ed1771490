/*
 * Decrypts master data on a worker thread and hands each result back on Unity's main thread.
 * StartDecrypt reads the key, runs Decrypt inside Task.Run, and puts the callback and its result
 * into a locked queue. Update empties that queue every frame and calls the callbacks there.
 * Callbacks only run while the component is alive and updating, for example on the object made by
 * CreateThreadCryptManager.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Threading.Tasks;
using UnityEngine;

namespace Delta.Network.WebRequest
{
    /// <summary>
    /// マスターデータの復号を別スレッドで行い、結果をメインスレッド(Update)で返す
    /// The first commit gives neither the cipher nor the key of the master data. This takes the
    /// plain form its callers imply: AES-CBC with PKCS7 padding, the 16-byte IV at the head of the
    /// data and the key (ASCII, 16/24/32 bytes) from the setting DELTA_MASTER_KEY.
    /// </summary>
    public class CryptManager : MonoBehaviour
    {
        /// <summary>鍵の設定名(環境変数)</summary>
        private const string KeySettingName = "DELTA_MASTER_KEY";

        /// <summary>IVの長さ</summary>
        private const int IvLength = 16;

        /// <summary>終わった復号(メインスレッドで結果を渡す)</summary>
        private readonly Queue<KeyValuePair<Action<byte[]>, byte[]>> finished = new Queue<KeyValuePair<Action<byte[]>, byte[]>>();

        /// <summary>
        /// 復号用のオブジェクトを作る
        /// </summary>
        public static GameObject CreateThreadCryptManager()
        {
            var obj = new GameObject("CryptManager");
            obj.AddComponent<CryptManager>();
            return obj;
        }

        /// <summary>
        /// 復号を始める。失敗したら null を渡す
        /// </summary>
        public void StartDecrypt(byte[] data, Action<byte[]> onFinished)
        {
            // The key is read on the calling thread before the task starts. ASCII encoding gives
            // one byte per character, so the key's length in characters sets the AES key size.
            var key = Environment.GetEnvironmentVariable(KeySettingName) ?? "";
            Task.Run(() =>
            {
                byte[] result = null;
                try
                {
                    result = Decrypt(data, System.Text.Encoding.ASCII.GetBytes(key));
                }
                catch (Exception e) when (e is CryptographicException || e is ArgumentException)
                {
                    // The result stays null here, so the callback is still queued and receives
                    // null.
                    Debug.LogWarning("CryptManager: " + e.Message);
                }
                // Update reads the same queue on the main thread, so every access to it holds this
                // lock.
                lock (finished)
                {
                    finished.Enqueue(new KeyValuePair<Action<byte[]>, byte[]>(onFinished, result));
                }
            });
        }

        /// <summary>
        /// 先頭16バイトをIVとしてAES-CBCで復号する
        /// </summary>
        public static byte[] Decrypt(byte[] data, byte[] key)
        {
            // This ArgumentException is caught in StartDecrypt and turned into a null result.
            if (data == null || data.Length < IvLength)
            {
                throw new ArgumentException("data is shorter than the IV");
            }
            using (var aes = Aes.Create())
            {
                aes.Mode = CipherMode.CBC;
                aes.Padding = PaddingMode.PKCS7;
                aes.Key = key;
                var iv = new byte[IvLength];
                Array.Copy(data, iv, IvLength);
                aes.IV = iv;
                using (var decryptor = aes.CreateDecryptor())
                {
                    // For example, with 48 bytes of data, bytes 0 to 15 are the IV and 32 bytes of
                    // ciphertext from offset 16 are decrypted. After PKCS7 padding is removed,
                    // that gives 16 to 31 bytes of output.
                    return decryptor.TransformFinalBlock(data, IvLength, data.Length - IvLength);
                }
            }
        }

        private void Update()
        {
            while (true)
            {
                KeyValuePair<Action<byte[]>, byte[]> item;
                lock (finished)
                {
                    if (finished.Count == 0)
                    {
                        return;
                    }
                    item = finished.Dequeue();
                }
                // The callback runs after the lock is released, so worker threads can enqueue
                // while it runs.
                item.Key?.Invoke(item.Value);
            }
        }
    }
}
