/*
 * Awake records this instance in the static world_. OnDestroy clears it only while it is still
 * this instance, so destroying an older world leaves a newer one registered. Each spawn lookup
 * filters spawnPoints_ afresh, skipping unset or destroyed entries.
 */
using System.Collections.Generic;
using IwSdk.Common.Constant;
using UnityEngine;

namespace IwSdk.Component.Gimmick.World
{
    /// <summary>
    /// Root of a loaded world: its attribute flags and its spawn points. The world loaded last
    /// is the one GetWorld returns.
    /// </summary>
    public class IW_World : MonoBehaviour
    {
        //--------------------------------------------------------------
        static IW_World world_ = null;      //読み込まれているワールド

        //--------------------------------------------------------------
        [SerializeField] IW_WorldAttributeFlag attributeFlag_ = IW_WorldAttributeFlag.None;
        /// <summary>
        /// Entries may be null or destroyed; the getters filter them out.
        /// </summary>
        [SerializeField] List<Transform> spawnPoints_ = new List<Transform>();

        //--------------------------------------------------------------
        public string DirectSawnPoint { get; set; } = "";   //直接指定のスポーン名

        //--------------------------------------------------------------
        public static IW_World GetWorld()
        {
            return world_;
        }

        //--------------------------------------------------------------
        void Awake()
        {
            world_ = this;
        }

        void OnDestroy()
        {
            if (world_ == this)
            {
                world_ = null;
            }
        }

        //--------------------------------------------------------------
        public bool GetAttributeFlag(IW_WorldAttributeFlag flag)
        {
            // True when any bit of flag is set, so a combined flag matches if either part does.
            return (attributeFlag_ & flag) != 0;
        }

        //--------------------------------------------------------------
        // すべてのスポーン地点
        public Transform[] GetSpawnPoint()
        {
            return spawnPoints_.FindAll(p => p != null).ToArray();
        }

        // nameという名前のスポーン地点
        public Transform[] GetSpawnPoint(string name)
        {
            // A null or empty name gives an empty array; every point with a matching name is
            // returned.
            return spawnPoints_.FindAll(p => p != null && !string.IsNullOrEmpty(name) && p.name == name).ToArray();
        }

        // 直接指定のスポーン地点
        public Transform[] GetDirectSawnPoint()
        {
            // DirectSawnPoint defaults to "", so this gives an empty array until it is set.
            return GetSpawnPoint(DirectSawnPoint);
        }
    }
}
