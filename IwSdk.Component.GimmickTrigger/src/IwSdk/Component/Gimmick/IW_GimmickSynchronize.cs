/*
 * Gives each synchronised gimmick object a byte layout for its shared data and a place in a static
 * registry that looks objects up by world UUID or server entity ID. Awake builds the layout from
 * the actions in the same root that send to this object and then registers it; OnDestroy takes it
 * out, and Clear empties the registry. Holding and releasing are only requested here, through
 * static events that the client subscribes to. A change of entity ID is announced through
 * OnEntityIDChanged. Derived classes add their own data kinds through AddOwnTypes before offsets
 * are assigned.
 */
using System;
using System.Collections.Generic;
using IwSdk.Common.Constant;
using UnityEngine;

namespace IwSdk.Component.Gimmick
{
    /// <summary>
    /// Network state of a gimmick object. Which client holds it is asked of the client through
    /// the static IsHolder delegate.
    /// The object's synchronisation data is one buffer: a block for each kind of data the actions
    /// aimed at it send (ActionTypes), in the order of the kind's value, each as long as
    /// IW_GimmickActionCluster.GetSynchroDataSize gives. Every client lays the same scene out the
    /// same way, so a block's offset names its kind on the wire.
    /// </summary>
    public class IW_GimmickSynchronize : MonoBehaviour
    {
        //--------------------------------------------------------------
        public delegate bool HolderCheckDelegate(IW_GimmickSynchronize sync);
        public delegate void SynchronizeDelegate(IW_GimmickSynchronize sync);

        //--------------------------------------------------------------
        // 自身がホルダか（クライアントが設定）
        public static HolderCheckDelegate IsHolder = null;

        // ホルダ取得・解放の要求（クライアントが設定）
        public static event SynchronizeDelegate SetHolder;
        public static event SynchronizeDelegate ReleaseHolder;

        //--------------------------------------------------------------
        static readonly List<IW_GimmickSynchronize> syncList_ = new List<IW_GimmickSynchronize>();
        /// <summary>
        /// Maps a dynamically created object's component to its parent's; each child has at most
        /// one parent.
        /// </summary>
        static readonly Dictionary<IW_GimmickSynchronize, IW_GimmickSynchronize> dynamicRelation_ = new Dictionary<IW_GimmickSynchronize, IW_GimmickSynchronize>();

        /// <summary>
        /// Exposes the shared list itself, not a copy.
        /// </summary>
        public static List<IW_GimmickSynchronize> SyncList => syncList_;

        //--------------------------------------------------------------
        [SerializeField]
        ulong uuid_ = 0;                //ワールド上の固有ID（動的生成は0）

        ulong entityId_ = 0;
        /// <summary>
        /// Rebuilt on each SetupSynchronize; being a SortedDictionary, it yields keys in ascending
        /// enum order, which is the layout order.
        /// </summary>
        readonly SortedDictionary<IW_GimmickActionType, ushort> offsets_ = new SortedDictionary<IW_GimmickActionType, ushort>();
        /// <summary>
        /// Kinds are never removed, so kinds added earlier survive later layout runs and the layout
        /// only grows.
        /// </summary>
        readonly SortedSet<IW_GimmickActionType> types_ = new SortedSet<IW_GimmickActionType>();

        //--------------------------------------------------------------
        public event SynchronizeDelegate OnEntityIDChanged;

        public ulong UUID { get => uuid_; set => uuid_ = value; }
        public ulong HolderID { get; set; } = 0;
        /// <summary>
        /// Set by the client to mark that synchronisation data has been received for this object.
        /// </summary>
        public bool IsSet { get; set; } = false;        //同期データを受信した
        public int TotalByte { get; private set; } = 0;
        public IEnumerable<IW_GimmickActionType> ActionTypes => offsets_.Keys;

        //--------------------------------------------------------------
        // サーバーのエンティティID（0は未登録）
        public ulong EntityID
        {
            get => entityId_;
            set
            {
                // Setting the same value again raises no event, so subscribers hear only real
                // changes.
                if (entityId_ != value)
                {
                    entityId_ = value;
                    OnEntityIDChanged?.Invoke(this);
                }
            }
        }

        //--------------------------------------------------------------
        protected virtual void Awake()
        {
            // The layout is built before the object joins the list, so anything found through the
            // list already has its offsets.
            SetupSynchronize();
            CheckInList();
        }

        //--------------------------------------------------------------
        protected virtual void OnDestroy()
        {
            syncList_.Remove(this);
            // Only this object's own entry as a child is dropped here.
            dynamicRelation_.Remove(this);
        }

        //--------------------------------------------------------------
        // 同期データの種類を加える（SetupSynchronizeで配置し直す）
        public void AddActionType(IW_GimmickActionType type)
        {
            // Kinds with a data size of 0 never get a block, so every block has a distinct,
            // growing offset.
            if (0 < IW_GimmickActionCluster.GetSynchroDataSize(type))
            {
                types_.Add(type);
            }
        }

        //--------------------------------------------------------------
        // このオブジェクトに向くアクションから同期データの並びを作る
        public void SetupSynchronize()
        {
            // Scans the whole root, inactive objects included, so actions anywhere in the same
            // root can add blocks to this object.
            foreach (var action in transform.root.GetComponentsInChildren<IW_GimmickActionCluster>(true))
            {
                if (action.SendsTo(gameObject))
                {
                    foreach (var type in action.GetSynchroTypes())
                    {
                        AddActionType(type);
                    }
                }
            }
            AddOwnTypes();
            offsets_.Clear();
            // Example: kinds A (4 bytes) and B (8 bytes), with A below B, give A offset 0 and B
            // offset 4, and TotalByte becomes 12.
            int offset = 0;
            foreach (var type in types_)
            {
                offsets_[type] = (ushort)offset;
                offset += IW_GimmickActionCluster.GetSynchroDataSize(type);
            }
            TotalByte = offset;
        }

        //--------------------------------------------------------------
        // 派生クラスが自身の同期データを加える
        protected virtual void AddOwnTypes()
        {
        }

        //--------------------------------------------------------------
        public ushort GetOffset(IW_GimmickActionType type)
        {
            // 0 is also the first block's offset, so only GetEachSize returning 0 shows that a
            // kind is absent.
            return offsets_.TryGetValue(type, out var offset) ? offset : (ushort)0;
        }

        //--------------------------------------------------------------
        public ushort GetEachSize(IW_GimmickActionType type)
        {
            return offsets_.ContainsKey(type) ? (ushort)IW_GimmickActionCluster.GetSynchroDataSize(type) : (ushort)0;
        }

        //--------------------------------------------------------------
        // オフセットの位置にある同期データの種類。なければNOT_SPECIFIED
        public IW_GimmickActionType GetTypeByOffset(ushort offset)
        {
            // Offsets are unique because every kind has a size above 0, so at most one kind
            // matches.
            foreach (var pair in offsets_)
            {
                if (pair.Value == offset)
                {
                    return pair.Key;
                }
            }
            return IW_GimmickActionType.GIMMICK_ACTION_TYPE_NOT_SPECIFIED;
        }

        //--------------------------------------------------------------
        // 一覧に登録する
        public void CheckInList()
        {
            // The check keeps a second call from registering the object twice.
            if (!syncList_.Contains(this))
            {
                syncList_.Add(this);
            }
        }

        //--------------------------------------------------------------
        public void RequestHolder()
        {
            SetHolder?.Invoke(this);
        }

        //--------------------------------------------------------------
        public void RequestRelease()
        {
            ReleaseHolder?.Invoke(this);
        }

        //--------------------------------------------------------------
        public static void Clear()
        {
            syncList_.Clear();
            dynamicRelation_.Clear();
        }

        //--------------------------------------------------------------
        public static IW_GimmickSynchronize GetSynchronizeByEntityID(ulong entityId)
        {
            // Entity ID 0 means not registered, so it never matches. With duplicates, the first
            // object in list order wins; the UUID lookup below follows the same rule.
            return entityId == 0 ? null : syncList_.Find(s => s != null && s.EntityID == entityId);
        }

        //--------------------------------------------------------------
        public static IW_GimmickSynchronize GetSynchronizeByUUID(ulong uuid)
        {
            return uuid == 0 ? null : syncList_.Find(s => s != null && s.UUID == uuid);
        }

        //--------------------------------------------------------------
        // 動的生成の子と親の関係
        public static void AddDynamicRelation(IW_GimmickSynchronize child, IW_GimmickSynchronize parent)
        {
            // A second call for the same child replaces the earlier parent.
            dynamicRelation_[child] = parent;
        }

        //--------------------------------------------------------------
        public static IW_GimmickSynchronize GetDynamicRelation(IW_GimmickSynchronize child)
        {
            return dynamicRelation_.TryGetValue(child, out var parent) ? parent : null;
        }

        //--------------------------------------------------------------
        // ニアキャスト用の整数座標（0.1単位、NetworkPlayerManager.EntityPosition が 10 で割る）
        public static void ConvertNearcastPosition(Vector3 position, ref int x, ref int y, ref int z)
        {
            // Example: x = 1.26 becomes 12.6, which rounds to 13, so a difference below 0.1 units
            // can be lost.
            x = Mathf.RoundToInt(position.x * 10f);
            y = Mathf.RoundToInt(position.y * 10f);
            z = Mathf.RoundToInt(position.z * 10f);
        }

        //--------------------------------------------------------------
        public static void ConvertNearcastPosition(Transform t, ref int x, ref int y, ref int z)
        {
            ConvertNearcastPosition(t.position, ref x, ref y, ref z);
        }
    }
}
