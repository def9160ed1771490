using UnityEngine;

namespace Delta.DummyClient
{
    /// <summary>
    /// Connect / disconnect switch of the load-test client. A batch run has no screen, so it
    /// starts switched on.
    /// </summary>
    public class DummyGUI : MonoBehaviour
    {
        /// <summary>
        /// ダミーをリアルタイムサーバーに接続するか
        /// </summary>
        public bool mrsConnectFlag = false;

        private void Awake()
        {
            if (Application.isBatchMode)
            {
                mrsConnectFlag = true;
            }
        }

        private void OnGUI()
        {
            if (GUI.Button(new Rect(10, 10, 160, 40), mrsConnectFlag ? "Disconnect" : "Connect"))
            {
                mrsConnectFlag = !mrsConnectFlag;
            }
        }
    }
}
