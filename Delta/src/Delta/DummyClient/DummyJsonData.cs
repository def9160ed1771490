using System;
using UnityEngine;

namespace Delta.DummyClient
{
    /// <summary>
    /// Settings of the load-test client, read from a JSON text; batch-mode arguments of DummyTest
    /// overwrite some of them.
    /// </summary>
    public class DummyJsonData : MonoBehaviour
    {
        [Serializable]
        public class SettingData
        {
            /// <summary>ダミーの数</summary>
            public int num = 1;
            /// <summary>出現位置(グリッドの角、またはランダム範囲の中心)</summary>
            public Vector3 spawnPoint = Vector3.zero;
            /// <summary>グリッド配置の間隔</summary>
            public float spawnGridSize = 1.0f;
            /// <summary>ランダム配置の範囲(中心からの幅)</summary>
            public float spawnThreshold = 1.0f;
            /// <summary>頭の高さ</summary>
            public float height = 1.5f;
            /// <summary>リアルタイムサーバーへの接続タイムアウト(ミリ秒)</summary>
            public uint timeout_msec = 20000u;
        }

        /// <summary>
        /// JSON of SettingData; fields it leaves out keep their defaults.
        /// </summary>
        [SerializeField] private TextAsset settingJson = null;

        public SettingData settingData = new SettingData();

        private void Awake()
        {
            if (settingJson != null)
            {
                JsonUtility.FromJsonOverwrite(settingJson.text, settingData);
            }
        }
    }
}
