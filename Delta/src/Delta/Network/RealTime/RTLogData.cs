/*
 * Holds one realtime log entry: who it concerns, the entity it belongs to, its raw payload and
 * message text, and flags for system and behavior messages. The main constructor fills the
 * network-side fields. log_type and both account names are left for RTLogManager.Add to set
 * through SetID, SetAccountName and SetTargetAccountName. The copy constructor duplicates every
 * field, so readers can get a snapshot of a stored entry.
 */
using UnityEngine;

namespace Delta.Network.RealTime {
    /// <summary>
    /// リアルタイムログデータクラス
    /// </summary>
    public class RTLogData {

        /// <summary>
        /// Assigned by RTLogManager.Add from a running counter that starts at 1, and matched by
        /// RTLogManager.Remove to find entries.
        /// </summary>
        public uint log_id; //<! ログＩＤ
        public ulong entity_id; //<! エンティティー対象ＩＤ
        public int entity_type; //<! エンティティーのデータ型
        public ulong character_id; //<! キャラクターの64bitID
        public string character_uuid = string.Empty; //キャラクター識別子
        public string target_character_uuid = string.Empty; //特定キャラクター識別子
        public string account_name = string.Empty; //アカウント名称
        public string target_account_name = string.Empty; //特定アカウント識別子
        public ushort nearcast_type; //<! 登録したキャラクターから近いキャストタイプ
        public byte[] dat; //<! 登録したデータ
        public string msg = string.Empty; //<! エンティティー用リアルタイムログメッセージ
        public RTLogType log_type; //<! ログタイプ
        public string msg_uuid = ""; //<! 運営メッセージ識別子
        public RTLogCommandId rtLogCommandId; //ログコマンド

        public bool b_value = false; //<! リアルタイムログ(キャラクター名等)のbool_valu
        public int i_value = 0; //<! リアルタイムログ(キャラクター名等)のint_value
        public float f_value = 0f; //<! リアルタイムログ(キャラクター名等)のfloat_valu
        public string s_value = string.Empty; //<! リアルタイムログ(キャラクター名等)のstring_value

        public long recvGameUnixTime = 0; //受信時間

        public bool isSystemMessage = false; //運営メッセージか
        public bool isBehaviorMessage = false; //運営メッセージボード動作か

        ////////////////////////////////////////////////////////////////
        public RTLogData(uint _log_id, ulong _entity_id, int _entity_type, ulong _character_id, string _character_uuid, string _target_character_uuid,
                         ushort _nearcast_type, byte[] _dat, string _msg = "", string _msg_uuid = "", long _recvGameUnixTime = 0, RTLogCommandId _rtLogCommandId = RTLogCommandId.None, bool _isSystemMessage = false, bool _isBehaviorMessage = false) {
            // Field initializers run before this body, so passing null for a uuid, the message or
            // the message id replaces the empty-string default with null.
            log_id = _log_id;
            entity_id = _entity_id;
            entity_type = _entity_type;
            character_id = _character_id;
            character_uuid = _character_uuid;
            target_character_uuid = _target_character_uuid;
            nearcast_type = _nearcast_type;
            dat = _dat;
            msg = _msg;
            msg_uuid = _msg_uuid;
            recvGameUnixTime = _recvGameUnixTime;
            rtLogCommandId = _rtLogCommandId;
            isSystemMessage = _isSystemMessage;
            isBehaviorMessage = _isBehaviorMessage;
        }
        ////////////////////////////////////////////////////////////////
        public RTLogData(RTLogData _data) {
            // The copy is shallow for dat: both objects share the same byte array, so a change to
            // its contents shows in both. ClearDat only nulls the reference in the instance it is
            // called on.
            log_id = _data.log_id;
            entity_id = _data.entity_id;
            entity_type = _data.entity_type;
            character_id = _data.character_id;
            character_uuid = _data.character_uuid;
            target_character_uuid = _data.target_character_uuid;
            nearcast_type = _data.nearcast_type;
            dat = _data.dat;
            // log_type, the account names and the four value fields are copied here as well,
            // although the main constructor leaves them at their defaults.
            log_type = _data.log_type;
            account_name = _data.account_name;
            target_account_name = _data.target_account_name;
            msg = _data.msg;
            msg_uuid = _data.msg_uuid;
            recvGameUnixTime = _data.recvGameUnixTime;
            rtLogCommandId = _data.rtLogCommandId;
            isSystemMessage = _data.isSystemMessage;
            isBehaviorMessage = _data.isBehaviorMessage;
            b_value = _data.b_value;
            i_value = _data.i_value;
            f_value = _data.f_value;
            s_value = _data.s_value;
        }

        public void SetID(uint _id) {
            // Overwrites any id already set; RTLogManager.Add calls this before storing the entry.
            log_id = _id;
        }
        public uint GetID() {
            return log_id;
        }
        public void SetAccountName(string _account_name) {
            account_name = _account_name;
        }

        public string GetAccountName() {
            return account_name;
        }

        public void SetTargetAccountName(string _account_name) {
            target_account_name = _account_name;
        }

        public string GetTargetAccountName() {
            return target_account_name;
        }

        public void ClearDat() {
            // Drops only this instance's reference to the payload; a copy made earlier keeps its
            // own reference to the same array.
            dat = null;
        }
    }
}
