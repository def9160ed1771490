/*
 * Groups the enums shared by the realtime code: connection states and connection step types,
 * custom RPC command ids, and entity and entity-object kinds.
 */
using UnityEngine;

namespace Delta.Network.RealTime
{
    /// <summary>
    /// Realtime関連の定義定数を纏める
    /// </summary>
    public class RealtimeConst
    {
        public enum CONNECTION_STATE
        {
            CONNECTING,
            SUCCEEDED,
            FAILED,
        };

        public enum CONNECTION_TYPE
        {
            Normal,
            Step1,
            Step2,
            /// <summary>
            /// MAX is 3, the count of the members before it, so it can serve as an array size or
            /// loop bound.
            /// </summary>
            MAX
        }
        /// <summary>
        /// 汎用的なRPCコマンドID
        /// 送受信の定義。
        /// </summary>
        public enum CUSTOM_RPC_ID
        {
            BEGIN = 0,

            EMOTE_ACTION = 128,
            CHARACTER_INFO = 129
        };
        // エンティティータイプ
        public enum ENTITYTYPE
        {
            /// <summary>
            /// The values are single bits, 1 and 2, so they can be combined and tested with a
            /// bitwise AND.
            /// </summary>
            ET_AVATAR = (1 << 0),
            ET_OBJECT = (1 << 1), // オブジェクト

        };
        // エンティティーオブジェクトタイプ
        public enum ENTITY_OBJ_TYPE
        {
        	MyPlayerCharacter = 0,
        	OtherPlayerCharacter = 1,
            EmoteObject = 2,
            Unknown = 3,
        }
    }
}
