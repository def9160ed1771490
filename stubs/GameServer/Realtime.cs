// Stand-in for the game's realtime (iw) server: rooms by world id, one player entity per joined link,
// entities created by clients, and relays of nearcasts, unicasts and chat to the room's members (and the web API's
// world messages). Each entity keeps a data block (a player's as long as its join's max length, a created entity's
// as its creation's): a nearcast is written into it at its offset (the block grows to hold it), and an entity query
// answers with the whole block.
// A gimmick of a world (asked for by its UUID) gets its entity on first asking; a gimmick's nearcasts reach its
// sender too.
// Payload layouts are those of the client's iw/Client.cs (little endian).
using System;
using System.Collections.Generic;
using System.Linq;

namespace GameServer
{
    public sealed class Realtime : IRecordHandler
    {
        const int EntityAvatar = 1, EntityGimmick = 2;
        const int ResultOk = 0, ResultNotAllowed = 1;

        sealed class Entity
        {
            public ulong Id, Uuid, HolderId, World;
            public int Type;
            public byte[] Data = new byte[0];
            public Member Owner;
        }

        sealed class Member
        {
            public Peer Peer;
            public ulong World, UserId;
            public Entity Player;
        }

        readonly object gate = new object();
        readonly Accounts accounts;
        readonly Action<string> log;
        readonly Dictionary<int, Member> members = new Dictionary<int, Member>();
        readonly Dictionary<ulong, Entity> entities = new Dictionary<ulong, Entity>();
        ulong lastEntityId, lastSerial;

        public Realtime(Accounts accounts, Action<string> log)
        {
            this.accounts = accounts;
            this.log = log;
        }

        /// <summary>The user ids (character ids) joined to a world now.</summary>
        public List<ulong> UsersIn(ulong world)
        {
            lock (gate) return Room(world).Select(m => m.UserId).ToList();
        }

        /// <summary>A world message (record 40: its type, then its data) to every member of the world.</summary>
        public void WorldMessage(ulong world, ushort type, byte[] data)
        {
            lock (gate) foreach (var m in Room(world).ToList()) m.Peer.Send(40, new FieldWriter().U16(type).Bytes(data).ToArray());
            log("rt world " + world + " message " + type + " to " + UsersIn(world).Count);
        }

        static double Now() { return (DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds; }

        IEnumerable<Member> Room(ulong world) { return members.Values.Where(m => m.World == world); }

        void ToRoom(Member from, bool includeSelf, ushort type, byte[] payload, ushort options = 0)
        {
            foreach (var m in Room(from.World).ToList())
                if (includeSelf || m != from) m.Peer.Send(type, payload, options);
        }

        public void OnRecord(Peer peer, ushort type, ushort options, byte[] payload)
        {
            lock (gate) Handle(peer, type, options, new FieldReader(payload));
        }

        void Handle(Peer peer, ushort type, ushort options, FieldReader r)
        {
            members.TryGetValue(peer.Id, out var me);
            if (type == 1)
            {
                ulong world = r.U64(), user = r.U64(), key = r.U64();
                r.U16();
                ushort maxLen = r.U16();
                if (me != null) Leave(me);
                if (!accounts.AccessKeyFits(user, key))
                {
                    peer.Send(2, new FieldWriter().I32(ResultNotAllowed).U64(0).ToArray());
                    log("rt " + peer + " join world " + world + " user " + user + ": access key does not fit");
                    return;
                }
                me = new Member { Peer = peer, World = world, UserId = user };
                var player = new Entity { Id = ++lastEntityId, Uuid = user, Type = EntityAvatar, Data = new byte[maxLen], Owner = me, World = world };
                player.HolderId = player.Id;
                me.Player = player;
                entities[player.Id] = player;
                members[peer.Id] = me;
                peer.Send(2, new FieldWriter().I32(ResultOk).U64(player.Id).ToArray());
                log("rt " + peer + " join world " + world + " user " + user + " -> entity " + player.Id + ", " + Room(world).Count() + " in room");
                return;
            }
            if (type == 21)
            {
                float sent = r.F32();
                peer.Send(22, new FieldWriter().F32(sent).F64(Now()).ToArray(), options);
                log("rt " + peer + " ping");
                return;
            }
            if (me == null)
            {
                log("rt " + peer + " record " + type + " before join: dropped");
                return;
            }
            switch (type)
            {
                case 8:
                case 9:
                {
                    ulong id = r.U64();
                    int x = 0, y = 0, z = 0;
                    if (type == 8)
                    {
                        x = r.I32();
                        y = r.I32();
                        z = r.I32();
                    }
                    ushort offset = r.U16();
                    r.F32();
                    r.U8();
                    byte[] data = r.Bytes();
                    if (!entities.TryGetValue(id, out var e)) break;
                    if (e.Data.Length < offset + data.Length) Array.Resize(ref e.Data, offset + data.Length);
                    Buffer.BlockCopy(data, 0, e.Data, offset, data.Length);
                    // a gimmick's state goes to its sender too, which applies it only when it comes back
                    bool gimmick = e.Type == EntityGimmick;
                    if (type == 8) ToRoom(me, gimmick, 4, new FieldWriter().U64(id).I32(x).I32(y).I32(z).ToArray(), RecordServer.Unreliable);
                    ToRoom(me, gimmick, 3, new FieldWriter().U64(id).U16(offset).Bytes(data).ToArray());
                    log("rt " + peer + " nearcast entity " + id + " " + data.Length + " bytes");
                    break;
                }
                case 10:
                case 11:
                {
                    ulong to = r.U64();
                    ushort offset = r.U16();
                    byte[] data = r.Bytes();
                    var target = type == 10 ? members.Values.FirstOrDefault(m => m.UserId == to && m.World == me.World)
                        : entities.TryGetValue(to, out var te) ? te.Owner : null;
                    target?.Peer.Send(12, new FieldWriter().U64(me.UserId).U64(me.Player.Id).U16(offset).Bytes(data).ToArray());
                    log("rt " + peer + " unicast to " + (type == 10 ? "user " : "entity ") + to + (target == null ? ": not here" : ""));
                    break;
                }
                case 13:
                {
                    r.F32();
                    r.I32();
                    r.I32();
                    r.I32();
                    byte[] data = r.Bytes();
                    ushort maxLen = r.U16();
                    var e = new Entity { Id = ++lastEntityId, Uuid = ++lastSerial, Type = EntityGimmick, Data = data, Owner = me, World = me.World };
                    if (e.Data.Length < maxLen) Array.Resize(ref e.Data, maxLen);
                    entities[e.Id] = e;
                    peer.Send(14, new FieldWriter().U64(e.Id).F64(Now()).U16(maxLen).ToArray());
                    log("rt " + peer + " entity create -> " + e.Id);
                    break;
                }
                case 15:
                {
                    ulong id = r.U64();
                    if (entities.Remove(id)) ToRoom(me, true, 16, new FieldWriter().U64(id).ToArray());
                    log("rt " + peer + " entity remove " + id);
                    break;
                }
                case 17:
                    log("rt " + peer + " leave, entity " + me.Player.Id);
                    Leave(me);
                    break;
                case 18:
                case 19:
                {
                    ulong id = r.U64();
                    if (!entities.TryGetValue(id, out var e)) break;
                    e.HolderId = type == 18 ? me.Player.Id : 0;
                    ToRoom(me, true, 20, new FieldWriter().U64(id).U64(e.HolderId).ToArray());
                    log("rt " + peer + " holder of " + id + " -> " + e.HolderId);
                    break;
                }
                case 23:
                case 24:
                {
                    ulong key = r.U64();
                    var e = type == 23 ? (entities.TryGetValue(key, out var q) ? q : null) : entities.Values.FirstOrDefault(x => x.Type == EntityGimmick && x.Uuid == key && x.World == me.World);
                    if (e == null && type == 24 && key != 0)
                    {
                        // a gimmick of the world itself (its UUID is fixed in the world): its entity is made on first asking
                        e = new Entity { Id = ++lastEntityId, Uuid = key, Type = EntityGimmick, World = me.World };
                        entities[e.Id] = e;
                    }
                    if (e != null) peer.Send(25, new FieldWriter().U64(e.Id).U64(e.Uuid).U64(e.HolderId).I32(e.Type).Bytes(e.Data).ToArray());
                    log("rt " + peer + (type == 23 ? " entity query " : " uuid query ") + key + (e == null ? ": unknown" : type == 24 ? " -> entity " + e.Id : ""));
                    break;
                }
                case 34:
                case 41:
                case 42:
                {
                    byte channel = r.U8();
                    byte[] data = r.Bytes();
                    ToRoom(me, true, 36, new FieldWriter().U64(me.UserId).U8(channel).Bytes(data).ToArray());
                    log("rt " + peer + " chat " + data.Length + " bytes");
                    break;
                }
                case 35:
                {
                    ulong to = r.U64();
                    byte[] data = r.Bytes();
                    var chat = new FieldWriter().U64(me.UserId).U8(2).Bytes(data).ToArray();
                    foreach (var m in members.Values.Where(m => m.UserId == to || m == me).ToList()) m.Peer.Send(36, chat);
                    log("rt " + peer + " whisper to user " + to);
                    break;
                }
                case 38:
                    peer.Send(39, new FieldWriter().U64(++lastSerial).ToArray());
                    log("rt " + peer + " serial number " + lastSerial);
                    break;
                default:
                    log("rt " + peer + " record " + type + ": not served");
                    break;
            }
        }

        /// <summary>Takes the member out of its room: its player entity goes, for it and the others.</summary>
        void Leave(Member me)
        {
            members.Remove(me.Peer.Id);
            entities.Remove(me.Player.Id);
            var removed = new FieldWriter().U64(me.Player.Id).ToArray();
            me.Peer.Send(16, removed);
            foreach (var m in Room(me.World).ToList()) m.Peer.Send(16, removed);
        }

        public void OnClosed(Peer peer)
        {
            lock (gate)
            {
                if (!members.TryGetValue(peer.Id, out var me)) return;
                log("rt " + peer + " closed, entity " + me.Player.Id + " leaves");
                Leave(me);
            }
        }
    }
}
