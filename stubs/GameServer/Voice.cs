// Stand-in for the game's voice (mmvv) server: rooms by room id, members with a server user id,
// app data and position, 16 mic slots per room, and relays of voice casts to the room's members.
// Payload layouts are those of the client's mmvv/Client.cs (little endian, byte arrays as u32 length
// and bytes).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace GameServer
{
    public sealed class Voice : IRecordHandler
    {
        const int MicSlots = 16;

        sealed class Member
        {
            public Peer Peer;
            public string Room;
            public uint UserId, IntId;
            public byte[] AppUserId, AppData;
            public int X, Y, Z;
        }

        readonly object gate = new object();
        readonly Action<string> log;
        readonly Dictionary<int, Member> members = new Dictionary<int, Member>();
        readonly Dictionary<string, uint[]> mics = new Dictionary<string, uint[]>();
        uint lastUserId;

        public Voice(Action<string> log) { this.log = log; }

        IEnumerable<Member> Room(string room) { return members.Values.Where(m => m.Room == room).ToList(); }

        static byte[] UserRecord(Member m, bool withData)
        {
            var w = new FieldWriter().U32(m.UserId).Bytes(m.AppUserId).U32(m.IntId);
            return (withData ? w.Bytes(m.AppData) : w).ToArray();
        }

        uint[] Mics(string room)
        {
            if (!mics.TryGetValue(room, out var slots)) mics[room] = slots = new uint[MicSlots];
            return slots;
        }

        byte[] MicList(string room)
        {
            var w = new FieldWriter().U32(MicSlots);
            foreach (var id in Mics(room))
            {
                var holder = id == 0 ? null : members.Values.FirstOrDefault(m => m.UserId == id);
                w.U32(id).Bytes(holder?.AppUserId);
            }
            return w.ToArray();
        }

        public void OnRecord(Peer peer, ushort type, ushort options, byte[] payload)
        {
            lock (gate) Handle(peer, type, new FieldReader(payload));
        }

        void Handle(Peer peer, ushort type, FieldReader r)
        {
            members.TryGetValue(peer.Id, out var me);
            if (type == 1)
            {
                uint seq = r.U32();
                ulong ts = r.U64();
                peer.Send(32, new FieldWriter().U32(seq).U64(ts).ToArray());
                log("voice " + peer + " ping " + seq);
                return;
            }
            if (type == 2)
            {
                if (me != null) Leave(me);
                me = new Member { Peer = peer, Room = Encoding.UTF8.GetString(r.Bytes()), AppUserId = r.Bytes(), IntId = r.U32() };
                r.U8();
                me.AppData = r.Bytes();
                me.UserId = ++lastUserId;
                members[peer.Id] = me;
                peer.Send(33, new FieldWriter().U32(me.UserId).I32(0).ToArray());
                foreach (var m in Room(me.Room)) if (m != me) m.Peer.Send(38, UserRecord(me, true));
                log("voice " + peer + " join room " + me.Room + " -> user " + me.UserId + ", " + Room(me.Room).Count() + " in room");
                return;
            }
            if (me == null)
            {
                log("voice " + peer + " record " + type + " before join: dropped");
                return;
            }
            switch (type)
            {
                case 3:
                    log("voice " + peer + " leave");
                    Leave(me);
                    break;
                case 4:
                    log("voice " + peer + " config " + Encoding.UTF8.GetString(r.Bytes()) + ": noted");
                    break;
                case 5:
                    me.AppData = r.Bytes();
                    foreach (var m in Room(me.Room)) m.Peer.Send(41, UserRecord(me, true));
                    log("voice " + peer + " app data " + me.AppData.Length + " bytes");
                    break;
                case 6:
                case 7:
                case 8:
                {
                    ushort seq = r.U16(), sub = r.U16(), width = r.U16(), height = r.U16();
                    byte[] data = r.Bytes();
                    var targets = type == 7 ? new[] { me } : Room(me.Room).Where(m => m != me);
                    foreach (var m in targets)
                    {
                        double dx = m.X - me.X, dy = m.Y - me.Y, dz = m.Z - me.Z;
                        short mag = (short)Math.Min(short.MaxValue, Math.Sqrt(dx * dx + dy * dy + dz * dz));
                        m.Peer.Send(34, new FieldWriter().U32(me.UserId).U32(me.IntId).I16(mag).U16(seq).U16(sub)
                            .U16(width).U16(height).U8(0).Bytes(data).ToArray(), RecordServer.Unreliable);
                    }
                    log("voice " + peer + (type == 6 ? " nearcast " : type == 7 ? " echoback " : " othercast ") + data.Length + " bytes");
                    break;
                }
                case 9:
                    foreach (var m in Room(me.Room)) peer.Send(40, UserRecord(m, true));
                    log("voice " + peer + " user list: " + Room(me.Room).Count());
                    break;
                case 10:
                case 11:
                {
                    byte index = r.U8();
                    var slots = Mics(me.Room);
                    if (index < MicSlots)
                    {
                        if (type == 10 && slots[index] == 0) slots[index] = me.UserId;
                        else if (type == 11 && slots[index] == me.UserId) slots[index] = 0;
                    }
                    var list = MicList(me.Room);
                    foreach (var m in Room(me.Room)) m.Peer.Send(36, list);
                    log("voice " + peer + (type == 10 ? " get mic " : " put mic ") + index);
                    break;
                }
                case 12:
                    peer.Send(36, MicList(me.Room));
                    log("voice " + peer + " mic holder list");
                    break;
                case 13:
                case 14:
                    log("voice " + peer + " block user: noted");
                    break;
                case 21:
                {
                    me.X = r.I32();
                    me.Y = r.I32();
                    me.Z = r.I32();
                    var pos = new FieldWriter().U32(me.UserId).U32(me.IntId).I32(me.X).I32(me.Y).I32(me.Z).ToArray();
                    foreach (var m in Room(me.Room)) if (m != me) m.Peer.Send(35, pos, RecordServer.Unreliable);
                    log("voice " + peer + " position " + me.X + "," + me.Y + "," + me.Z);
                    break;
                }
                default:
                    log("voice " + peer + " record " + type + ": not served");
                    break;
            }
        }

        void Leave(Member me)
        {
            members.Remove(me.Peer.Id);
            var slots = Mics(me.Room);
            bool freed = false;
            for (int i = 0; i < MicSlots; i++)
                if (slots[i] == me.UserId)
                {
                    slots[i] = 0;
                    freed = true;
                }
            foreach (var m in Room(me.Room))
            {
                m.Peer.Send(39, UserRecord(me, false));
                if (freed) m.Peer.Send(36, MicList(me.Room));
            }
        }

        public void OnClosed(Peer peer)
        {
            lock (gate)
            {
                if (!members.TryGetValue(peer.Id, out var me)) return;
                log("voice " + peer + " closed, user " + me.UserId + " leaves");
                Leave(me);
            }
        }
    }
}
