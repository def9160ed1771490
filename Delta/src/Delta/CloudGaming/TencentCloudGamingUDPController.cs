/*
 * Sends small key/value messages as UDP datagrams to a streaming agent at a configured host and
 * port. Initialize must run first: it creates the socket once and keeps the object alive across
 * scene loads. Each CustomDataChanelSendMessage call then packs its arguments and the static
 * IsWebViewSendMessage flag into one JSON datagram. OnDestroy closes the socket, and later sends
 * only log a warning.
 */
using System;
using System.Net.Sockets;
using System.Text;
using Delta.Core.Utility;
using UnityEngine;

namespace Delta.CloudGaming
{
    /// <summary>
    /// クラウドゲーミング時、同じマシンで動く配信エージェントへ UDP でカスタムデータを送る。
    /// エージェントはそれをプレイヤーの端末へ中継する(URL を開く、入力欄のフォーカス、マイクのオンオフなど)
    /// </summary>
    public class TencentCloudGamingUDPController : SingletonMonoBehaviour<TencentCloudGamingUDPController>
    {
        /// <summary>
        /// 送信が WebView からのものか(送る前に呼び出し側が立てる)
        /// </summary>
        public static bool IsWebViewSendMessage = false;

        /// <summary>
        /// 配信エージェントの宛先
        /// </summary>
        [SerializeField] private string agentHost = "127.0.0.1";
        [SerializeField] private int agentPort = 6060;

        /// <summary>
        /// JsonUtility writes the public fields of this Serializable class, so each datagram is one
        /// JSON object with key, value and webview members.
        /// </summary>
        [Serializable]
        private class CustomData
        {
            public string key;
            public string value;
            public bool webview;
        }

        private UdpClient udpClient_ = null;

        public void Initialize()
        {
            if (udpClient_ != null)
            {
                return;
            }
            udpClient_ = new UdpClient();
            // Connect on a UDP socket sends nothing; it only fixes the default destination that
            // the two-argument Send below uses.
            udpClient_.Connect(agentHost, agentPort);
            DontDestroyOnLoad(gameObject);
        }

        /// <summary>
        /// key と value を JSON にして送る。Initialize 前は送らない
        /// </summary>
        public void CustomDataChanelSendMessage(string key, string value)
        {
            if (udpClient_ == null)
            {
                Debug.LogWarning("[TencentCloudGamingUDPController] not initialized: " + key);
                return;
            }
            // A null value becomes an empty string so the JSON always carries a string. The
            // WebView flag is read at send time and is not reset here, so it applies to every send
            // until the caller clears it.
            var data = new CustomData { key = key, value = value ?? "", webview = IsWebViewSendMessage };
            byte[] bytes = Encoding.UTF8.GetBytes(JsonUtility.ToJson(data));
            try
            {
                // Only SocketException is caught, so a failed send logs a warning instead of
                // stopping the caller.
                udpClient_.Send(bytes, bytes.Length);
            }
            catch (SocketException e)
            {
                Debug.LogWarning("[TencentCloudGamingUDPController] send failed: " + e.Message);
            }
        }

        private void OnDestroy()
        {
            udpClient_?.Close();
            udpClient_ = null;
        }
    }
}
