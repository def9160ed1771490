/*
 * Encrypts and decrypts byte arrays with AES, either at once through the static methods or as jobs
 * started on an instance. A job runs Transform on a thread-pool task and then queues a closure.
 * Update drains that queue, so results arrive only while the component's object is active and
 * updating. The queue is the only state shared between threads, and every access to it is locked.
 * The caller's context rides along untouched to the callback.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Threading.Tasks;
using UnityEngine;

namespace IwSdk.Common
{
    /// <summary>
    /// AES (CBC, PKCS7) encryption of cached files and downloads. Start* run the work off the
    /// main thread and hand the result to the done delegate on the main thread (in Update);
    /// a failed job hands null to the fail delegate, or to the done delegate when there is none.
    /// </summary>
    public class IW_CryptManager : MonoBehaviour
    {
        //--------------------------------------------------------------
        public delegate void DoneDelegate(byte[] result, CallbackContext context);

        /// <summary>
        /// Worker tasks add to this queue and Update empties it, so every access takes a lock on
        /// the queue itself.
        /// </summary>
        readonly Queue<Action> doneList_ = new Queue<Action>();

        //--------------------------------------------------------------
        public static GameObject CreateThreadCryptManager()
        {
            // Jobs need an instance in the scene because only its Update delivers results. This
            // builds that instance and returns the new object, not the component.
            var obj = new GameObject("IW_CryptManager");
            obj.AddComponent<IW_CryptManager>();
            return obj;
        }

        //--------------------------------------------------------------
        public static byte[] Decrypt(byte[] data, byte[] iv, byte[] key)
        {
            // The static methods take the IV before the key, while the Start methods take the key
            // first; both pass key and then IV to Transform.
            return Transform(data, key, iv, false);
        }

        //--------------------------------------------------------------
        public static byte[] Encrypt(byte[] data, byte[] iv, byte[] key)
        {
            return Transform(data, key, iv, true);
        }

        //--------------------------------------------------------------
        public void StartDecrypt(byte[] data, byte[] key, byte[] iv, DoneDelegate done, DoneDelegate fail = null, CallbackContext context = null)
        {
            Start(data, key, iv, false, done, fail, context);
        }

        //--------------------------------------------------------------
        public void StartEncrypt(byte[] data, byte[] key, byte[] iv, DoneDelegate done, DoneDelegate fail = null, CallbackContext context = null)
        {
            Start(data, key, iv, true, done, fail, context);
        }

        //--------------------------------------------------------------
        void Start(byte[] data, byte[] key, byte[] iv, bool encrypt, DoneDelegate done, DoneDelegate fail, CallbackContext context)
        {
            // This runs off the main thread, so the delegates are queued for Update rather than
            // called here.
            Task.Run(() =>
            {
                byte[] result = null;
                try
                {
                    result = Transform(data, key, iv, encrypt);
                }
                catch (Exception e)
                {
                    Debug.LogWarning("IW_CryptManager: " + e.Message);
                }
                // A null result goes to fail when one was given, otherwise to done, so done
                // handlers must cope with null.
                var call = (result == null && fail != null) ? fail : done;
                lock (doneList_)
                {
                    doneList_.Enqueue(() => call?.Invoke(result, context));
                }
            });
        }

        //--------------------------------------------------------------
        private void Update()
        {
            // Delivers every result queued so far in one frame. The lock is dropped before each
            // call, so workers can keep queueing while a callback runs.
            while (true)
            {
                Action call;
                lock (doneList_)
                {
                    if (doneList_.Count == 0)
                    {
                        break;
                    }
                    call = doneList_.Dequeue();
                }
                call();
            }
        }

        //--------------------------------------------------------------
        static byte[] Transform(byte[] data, byte[] key, byte[] iv, bool encrypt)
        {
            // Null data returns null without throwing, which Start treats as a failure.
            if (data == null)
            {
                return null;
            }
            using (var aes = Aes.Create())
            {
                aes.Mode = CipherMode.CBC;
                aes.Padding = PaddingMode.PKCS7;
                // Setting a key or IV of a size AES rejects throws; Start catches and logs that,
                // and the job reports null.
                aes.Key = key;
                aes.IV = iv;
                using (var tr = encrypt ? aes.CreateEncryptor() : aes.CreateDecryptor())
                using (var ms = new MemoryStream())
                {
                    // Disposing the crypto stream writes the final padded block (or throws on bad
                    // padding when decrypting), so ms is read only after this block closes.
                    using (var cs = new CryptoStream(ms, tr, CryptoStreamMode.Write))
                    {
                        cs.Write(data, 0, data.Length);
                    }
                    return ms.ToArray();
                }
            }
        }
    }
}
