/*
 * Base of the gimmick actions: holds the action kind and its targets, and decides which
 * synchronisation blocks the action sends and how long each is. GetReceiver falls back to the
 * gimmick object that FindGimmickBaseAttached returns for this transform when no targets are set,
 * and SendsTo counts that gimmick as a recipient even when targets are set. GetSynchroTypes lists
 * the kind when the static GetSynchroDataSize table gives it a length above zero, plus a
 * receive-only block for sound; derived actions may override both virtual methods.
 */
using System.Collections.Generic;
using IwSdk.Common.Constant;
using UnityEngine;

namespace IwSdk.Component.Gimmick
{
    /// <summary>
    /// One action of a gimmick, on a child object of the trigger (IW_GimmickTriggerCluster) that
    /// sets it off; actionType_ names what it does and receiver_ the objects it acts on (none:
    /// the gimmick itself). The IW_GimmickAction_* kinds derive from this class.
    /// An action that sends synchronisation data sends the block of its own kind to each
    /// receiver; GetSynchroDataSize gives each block's length, from what the client writes.
    /// </summary>
    public class IW_GimmickActionCluster : MonoBehaviour
    {
        //--------------------------------------------------------------
        public IW_GimmickActionType actionType_ = IW_GimmickActionType.GIMMICK_ACTION_TYPE_NOT_SPECIFIED;

        /// <summary>
        /// Serialized so inspector targets are kept; left empty, the action targets its own
        /// gimmick.
        /// </summary>
        [SerializeField]
        protected List<GameObject> receiver_ = new List<GameObject>();     //アクションの対象

        /// <summary>
        /// Private but serialized, so code reads or changes it only through NeedHolder.
        /// </summary>
        [SerializeField]
        bool needHolder_ = false;       //実行前にホルダを取る

        //--------------------------------------------------------------
        public bool NeedHolder { get => needHolder_; set => needHolder_ = value; }

        //--------------------------------------------------------------
        public virtual IW_GimmickActionType GetActionType()
        {
            // GetSynchroTypes calls this rather than reading actionType_, so an override also
            // changes which blocks are sent.
            return actionType_;
        }

        //--------------------------------------------------------------
        // 対象のオブジェクト。指定がなければ所属するギミック
        public List<GameObject> GetReceiver()
        {
            // A non-empty list is returned as the field itself, not a copy, so a caller that
            // changes it changes the action's targets.
            if (0 < receiver_.Count)
            {
                return receiver_;
            }
            // With no targets a new list is built on each call; if no gimmick is found it is empty
            // and the action acts on nothing.
            var gimmick = IW_GimmickTriggerCluster.FindGimmickBaseAttached(transform);
            return gimmick != null ? new List<GameObject> { gimmick } : new List<GameObject>();
        }

        //--------------------------------------------------------------
        // objへ同期データを送るか（対象か、所属するギミック）
        public bool SendsTo(GameObject obj)
        {
            // True for any target and also for the action's own gimmick; with no targets the
            // second test repeats the first.
            return GetReceiver().Contains(obj) || IW_GimmickTriggerCluster.FindGimmickBaseAttached(transform) == obj;
        }

        //--------------------------------------------------------------
        // 送る同期データの種類
        public virtual IEnumerable<IW_GimmickActionType> GetSynchroTypes()
        {
            // A kind whose size is 0 yields nothing of its own kind.
            var type = GetActionType();
            if (0 < GetSynchroDataSize(type))
            {
                yield return type;
            }
            // A sound action yields two kinds in this order: its own 32-byte block, then the
            // 24-byte receive-only sound block.
            if (type == IW_GimmickActionType.GIMMICK_ACTION_TYPE_SOUND)
            {
                yield return IW_GimmickActionType.GIMMICK_ACTION_TYPE_SYNC_SOUND_TO_DATA_ONLY_RECV;
            }
        }

        //--------------------------------------------------------------
        // 同期データの長さ（バイト）。送らない種類は0
        public static int GetSynchroDataSize(IW_GimmickActionType type)
        {
            // Each length must match what every client writes and reads for that block, since
            // blocks are cut by these sizes. Any kind without a case returns 0 and sends no block.
            switch (type)
            {
                // 1 + 3 × 4 = 13 bytes.
                case IW_GimmickActionType.GIMMICK_ACTION_TYPE_COLOR_LERP: return 13;           //bool, rgb
                case IW_GimmickActionType.GIMMICK_ACTION_TYPE_DESTROY: return 1;
                // 1 + 3 × 4 + 1 = 14 bytes.
                case IW_GimmickActionType.GIMMICK_ACTION_TYPE_POS_LERP: return 14;             //bool, xyz, bool
                // 8 + 3 × 4 = 20 bytes.
                case IW_GimmickActionType.GIMMICK_ACTION_TYPE_ADD_POS: return 20;              //u64, xyz
                case IW_GimmickActionType.GIMMICK_ACTION_TYPE_ADD_ROTATION: return 20;
                // 1 + 4 × 4 + 1 = 18 bytes.
                case IW_GimmickActionType.GIMMICK_ACTION_TYPE_ROTATE: return 18;               //bool, xyzw, bool
                case IW_GimmickActionType.GIMMICK_ACTION_TYPE_SLIDE: return 9;
                case IW_GimmickActionType.GIMMICK_ACTION_TYPE_SOUND: return 32;
                // 1 + 8 + 2 = 11 bytes.
                case IW_GimmickActionType.GIMMICK_ACTION_TYPE_ON_TIMER: return 11;             //bool, f64, i16
                case IW_GimmickActionType.GIMMICK_ACTION_TYPE_MODEL_TRANSFORM: return 28;
                case IW_GimmickActionType.GIMMICK_ACTION_TYPE_OBJECT_ACTIVE: return 2;
                case IW_GimmickActionType.GIMMICK_ACTION_TYPE_VIDEO_PLAYER_CONTROL: return 33;
                case IW_GimmickActionType.GIMMICK_ACTION_TYPE_ANIMATOR_SPEED: return 5;
                case IW_GimmickActionType.GIMMICK_ACTION_TYPE_ANIMATOR_INT: return 9;
                case IW_GimmickActionType.GIMMICK_ACTION_TYPE_ANIMATOR_FLOAT: return 9;
                case IW_GimmickActionType.GIMMICK_ACTION_TYPE_ANIMATOR_BOOL: return 6;
                case IW_GimmickActionType.GIMMICK_ACTION_TYPE_ANIMATOR_TRIGGER: return 6;
                case IW_GimmickActionType.GIMMICK_ACTION_TYPE_SYNC_HOLDER: return 1;
                case IW_GimmickActionType.HOLDER_TRANSFORM: return 28;                         //位置, 回転, int
                case IW_GimmickActionType.HOLDER_TRANSFORM2: return 28;                        //速度, 角速度, float
                case IW_GimmickActionType.GIMMICK_ACTION_TYPE_PARTICLE_PLAY: return 2;
                // 1 + 1 + 256 = 258 bytes.
                case IW_GimmickActionType.GIMMICK_ACTION_TYPE_COMPONENT_ACTIVE: return 258;    //bool, bool, str(256)
                case IW_GimmickActionType.GIMMICK_ACTION_TYPE_RIGIDBODY_VELOCITY: return 32;
                case IW_GimmickActionType.GIMMICK_ACTION_TYPE_RIGIDBODY_FORCE: return 20;
                // 1 + 204 = 205 bytes.
                case IW_GimmickActionType.GIMMICK_ACTION_TYPE_SET_TEXT: return 205;            //bool, str(204)
                case IW_GimmickActionType.GIMMICK_ACTION_TYPE_SET_MAT: return 5;
                case IW_GimmickActionType.GIMMICK_ACTION_TYPE_ROTATE_AVATAR_VELOCITY_LERP: return 16;
                case IW_GimmickActionType.GIMMICK_ACTION_TYPE_SET_LIGHT: return 29;
                case IW_GimmickActionType.GIMMICK_ACTION_TYPE_PLAY_TIMELINE: return 19;
                case IW_GimmickActionType.GIMMICK_ACTION_TYPE_SYNC_SOUND_TO_DATA_ONLY_RECV: return 24;
                // 13 + 227 + 49 = 289 bytes.
                case IW_GimmickActionType.GIMMICK_ACTION_TYPE_POST_PROCESS: return 289;        //13 + 各効果 227 + ビネット 49
                case IW_GimmickActionType.GIMMICK_ACTION_TYPE_SWITCH_CAMERA: return 9;
                // 13 bytes then one per camera: 13 + 16 = 29.
                case IW_GimmickActionType.GIMMICK_ACTION_TYPE_TARGET_TEX_CAMERA: return 29;    //13 + カメラ16台
                case IW_GimmickActionType.GIMMICK_ACTION_TYPE_PICKUP_CHAT_INFO: return 10;
                // 256 + 4 + 4 + 8 = 272 bytes.
                case IW_GimmickActionType.GIMMICK_ACTION_TYPE_SET_URL: return 272;             //str(256), i32, i32, u64
                // 4 × 4 + 4 + 64 = 84 bytes.
                case IW_GimmickActionType.GIMMICK_ACTION_TYPE_SELFIE_CAMERA: return 84;        //i32 x4, f32, str(64)
                case IW_GimmickActionType.GIMMICK_ACTION_TYPE_TOUCH_PLAYER: return 9;
                case IW_GimmickActionType.GIMMICK_ACTION_TYPE_AMBIENT_LIGHT: return 14;
                case IW_GimmickActionType.GIMMICK_ACTION_TYPE_DIRECTIONAL_LIGHT: return 20;
                // 1 + 8 + 8 + 4 + 64 = 85 bytes.
                case IW_GimmickActionType.GIMMICK_ACTION_TYPE_PRESENT_OPEN: return 85;         //bool, i64, i64, i32, str(64)
                case IW_GimmickActionType.GIMMICK_ACTION_TYPE_ON_SCHEDULE_OFFSET: return 5;
                case IW_GimmickActionType.GIMMICK_ACTION_TYPE_RENDERER_VISIBILITY: return 2;
                case IW_GimmickActionType.GIMMICK_ACTION_TYPE_PDF_DISPLAY: return 11;
                // 1 + 512 = 513 bytes.
                case IW_GimmickActionType.GIMMICK_ACTION_TYPE_VALUE_STORE: return 513;         //bool + 512
                case IW_GimmickActionType.GIMMICK_ACTION_TYPE_FADE_COLOR: return 50;
                case IW_GimmickActionType.GIMMICK_ACTION_TYPE_SET_TEXTURE_INDEX: return 5;
                // 1 + 128 = 129 bytes.
                case IW_GimmickActionType.GIMMICK_ACTION_TYPE_FLAG_STORE: return 129;          //bool + 128
                case IW_GimmickActionType.GIMMICK_ACTION_TYPE_WEB_VIEW_DISPLAY: return 7;
                case IW_GimmickActionType.GIMMICK_ACTION_TYPE_WEB_VIDEO_PLAYER: return 18;
                case IW_GimmickActionType.GIMMICK_ACTION_TYPE_LIVE_VIDEO_PLAYER: return 9;
                // 1 + 64 = 65 bytes.
                case IW_GimmickActionType.GIMMICK_ACTION_TYPE_OBJECT_BUNDLE_ACTIVATE: return 65;   //bool + 対象64
                // GAT_UNKNOWN is given a 29-byte block, so an action of this kind does send data.
                case IW_GimmickActionType.GAT_UNKNOWN: return 29;                              //オブジェクト生成
                // Kinds not listed return 0, which GetSynchroTypes reads as no block of that kind.
                default: return 0;
            }
        }
    }
}
