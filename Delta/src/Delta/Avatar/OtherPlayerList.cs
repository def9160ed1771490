/*
 * Keeps remote players keyed by user id and offers lookups over them. RemoveUser only asks
 * NetworkPlayerManager to remove the player's entity and leaves UserDic unchanged. The three
 * lookups scan every entry rather than using the dictionary key. They skip null players and
 * players without a MunObjSync, and return the first match or null.
 */
using UnityEngine;
using Delta.Network.RealTime;
using System.Collections.Generic;

namespace Delta.Avatar
{
    public class OtherPlayerList : MonoBehaviour
    {
        // Avatar情報を格納するディクショナリ / String = ユーザーを判別するID , OtherPlayer = 他者アバター
        public Dictionary<string, OtherPlayer> UserDic = new Dictionary<string, OtherPlayer>();

        /// <summary>
        /// Unknown ids are ignored; a known id is removed through its entity id.
        /// </summary>
        public void RemoveUser(string uuid)
        {
            // ディクショナリのキーとして指定したユーザーIDが入っているか確認
            if (UserDic.ContainsKey(uuid))
            {
                NetworkPlayerManager.Instance.EntityRemove(UserDic[uuid].SyncObj.EntityID);
            }
        }

        /// <summary>
        /// ユーザーIDから他者アバターを探す
        /// </summary>
        /// <returns> 見つかった場合 / 他者アバター : 見つからなかった場合 / null </returns>
        public OtherPlayer GetOtherPlayerToUserId(uint appUserIntId)
        {
            // Compares the hash code of CharacterID with the numeric id reinterpreted as int, so
            // ids of 2^31 or more meet negative hash values; for example, uint 4294967295 becomes
            // -1. A null or empty CharacterID never matches.
            foreach (var avatar in UserDic)
            {
                OtherPlayer otherPlayer = avatar.Value;

                if (otherPlayer == null) continue;

                // Falls back to GetComponent when SyncObj has not been assigned.
                MunObjSync otherMun = (otherPlayer.SyncObj == null) ? otherPlayer.GetComponent<MunObjSync>() : otherPlayer.SyncObj;

                if (otherMun == null) continue;

                if (!string.IsNullOrEmpty(otherMun.CharacterID) && otherMun.CharacterID.GetHashCode() == (int)appUserIntId)
                {
                    return otherPlayer;
                }
            }

            return null;
        }

        /// <summary>
        /// ユーザーIDから他者アバターを探す
        /// </summary>
        /// <returns> 見つかった場合 / 他者アバター : 見つからなかった場合 / null </returns>
        public OtherPlayer GetOtherPlayerToUserId(string userId)
        {
            foreach (var avatar in UserDic)
            {
                OtherPlayer otherPlayer = avatar.Value;

                if (otherPlayer == null) continue;

                MunObjSync otherMun = (otherPlayer.SyncObj == null) ? otherPlayer.GetComponent<MunObjSync>() : otherPlayer.SyncObj;

                if (otherMun == null) continue;

                // Exact string equality; a null userId matches a player whose CharacterID is null.
                if (otherMun.CharacterID == userId)
                {
                    return otherPlayer;
                }
            }

            return null;
        }

        /// <summary>
        /// エンティティIdから他者アバターを探す
        /// </summary>
        public OtherPlayer GetOtherPlayerByEntidyId(ulong entieyId)
        {
            foreach (var avatar in UserDic)
            {
                OtherPlayer otherPlayer = avatar.Value;

                if (otherPlayer == null) continue;

                MunObjSync otherMun = (otherPlayer.SyncObj == null) ? otherPlayer.GetComponent<MunObjSync>() : otherPlayer.SyncObj;
                if (otherMun == null) continue;

                // The first player whose synced entity id equals the argument wins, in dictionary
                // enumeration order.
                if (otherMun.EntityID == entieyId)
                {
                    return otherPlayer;
                }
            }

            return null;
        }
    }
}
