using System;
using System.Collections.Generic;
using UnityEngine;
using Delta.Core.Utility;
using Delta.Avatar;
using Delta.Network.RealTime;

namespace Delta.WaitingLine
{
    /// <summary>
    /// 順番待ちエリア: the guests waiting at each waiting line (by its IW_WaitingLineSpindle id).
    /// The line's host keeps the order by the guests' reference ids (numbers the realtime server
    /// hands out) and sends it to everyone (MunObjSync.RpcSend_SyncHost); the others keep what the
    /// host sent last.
    /// </summary>
    public class WaitingLineManager : SingletonMonoBehaviour<WaitingLineManager>
    {
        [Serializable]
        public class Guest
        {
            public string uuid;
            public ulong referenceId;
        }

        [Serializable]
        class SyncParam
        {
            public List<Guest> guests = new List<Guest>();
        }

        class Line
        {
            public string hostUuid = "";
            public List<Guest> guests = new List<Guest>();
        }

        readonly Dictionary<uint, Line> lines_ = new Dictionary<uint, Line>();

        /// <summary>
        /// Our own reference id for the line we queue at, 0 until the server gives one.
        /// </summary>
        ulong referenceId_;

        public void WorldJoinSetUp()
        {
            lines_.Clear();
            referenceId_ = 0;
        }

        public void ReceiveReferenceID(ulong referenceId)
        {
            referenceId_ = referenceId;
        }

        Line GetLine(uint waitObjId)
        {
            Line line;
            if (!lines_.TryGetValue(waitObjId, out line))
            {
                line = new Line();
                lines_.Add(waitObjId, line);
            }
            return line;
        }

        /// <summary>
        /// The host sent the line's order.
        /// </summary>
        public void ReceiveSyncHostRPC(uint waitObjId, string syncParam, string hostUuid)
        {
            var line = GetLine(waitObjId);
            line.hostUuid = hostUuid;
            var param = string.IsNullOrEmpty(syncParam) ? null : JsonUtility.FromJson<SyncParam>(syncParam);
            line.guests = param?.guests ?? new List<Guest>();
        }

        /// <summary>
        /// (host) A guest joined the line.
        /// </summary>
        public void ReceiveJoinWaitingLineRPC(string guestUuid, uint waitObjId, ulong referenceId)
        {
            var line = GetLine(waitObjId);
            line.guests.RemoveAll(g => g.uuid == guestUuid);
            line.guests.Add(new Guest { uuid = guestUuid, referenceId = referenceId });
            line.guests.Sort((a, b) => a.referenceId.CompareTo(b.referenceId));
            SendSync(waitObjId, line);
        }

        /// <summary>
        /// (host) A guest left the line.
        /// </summary>
        public void ReceiveWaitingLineExit(string guestUuid, uint waitObjId)
        {
            var line = GetLine(waitObjId);
            if (line.guests.RemoveAll(g => g.uuid == guestUuid) > 0) SendSync(waitObjId, line);
        }

        /// <summary>
        /// The host took a guest out of the line; when it was us, we no longer wait. The host
        /// sends the new order itself, rearranged or not.
        /// </summary>
        public void ReceiveWaitingLineGuestRemove(ulong waitingId, uint waitObjId, bool rearrange)
        {
            var line = GetLine(waitObjId);
            line.guests.RemoveAll(g => g.referenceId == waitingId);
            if (waitingId != 0 && waitingId == referenceId_) referenceId_ = 0;
        }

        void SendSync(uint waitObjId, Line line)
        {
            var self = SingletonMonoBehaviour<NetworkPlayerManager>.Instance.SelfAvatar;
            if (self == null) return;
            var myUuid = UserInfoManager.Instance?.UserInfo?.LoginInfo?.characterUuid ?? "";
            line.hostUuid = myUuid;
            self.RpcSend_SyncHost(myUuid, waitObjId, JsonUtility.ToJson(new SyncParam { guests = line.guests }));
        }
    }
}
