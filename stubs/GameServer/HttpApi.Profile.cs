// Stand-in for the game's web API, the profile page's own parts: the room a character is in (profile/detail's room: the
// room of its latest room/allow while it is joined to that room's world, as room/info answers it), its face picture's
// version (my/profile's faceIconVersion, a new one at each thumbnail/upload or thumbnail/delete; "" before any), and the
// casts a room's staff appoint from a profile's host functions (room_cast/appointment and room_cast/dismissal of the
// form's target_character_uuid: the asker is staff, grade Staff or higher, of the room it is joined to, and the target is
// another account joined to the same room), listed by room/info among the room's staffCharacters (role Cast, grade Guest).
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace GameServer
{
    public sealed partial class HttpApi
    {
        const int CastRole = 2, GuestGrade = 0, StaffGrade = 30;
        readonly object profileGate = new object();
        // account uuid -> room uuid of its latest room/allow; account uuid -> face picture version; room uuid -> its casts
        readonly Dictionary<string, string> roomOf = new Dictionary<string, string>();
        readonly Dictionary<string, int> faceVersions = new Dictionary<string, int>();
        readonly Dictionary<string, HashSet<string>> castsOf = new Dictionary<string, HashSet<string>>();

        partial void AddProfileAnswers()
        {
            var allow = json["room/allow"];
            json["room/allow"] = f =>
            {
                var dat = allow(f);
                var a = accounts.Of(f);
                if (dat != null && a != null) lock (profileGate) roomOf[a.Uuid] = (string)dat["roomUuid"];
                return dat;
            };
            var detail = json["profile/detail"];
            json["profile/detail"] = f =>
            {
                var dat = detail(f);
                string room = RoomIn(accounts.ByUuid(Get(f, "target_character_uuid")));
                if (dat != null && room != null) dat["room"] = RoomInfo(room);
                return dat;
            };
            var info = json["room/info"];
            json["room/info"] = f =>
            {
                var dat = info(f);
                var staff = dat?["room"]?["staffCharacters"] as JArray;
                lock (profileGate)
                    if (staff != null && castsOf.TryGetValue((string)dat["room"]["roomUuid"], out var casts))
                        foreach (var uuid in casts.Where(c => !staff.Any(s => (string)s["uuid"] == c)))
                            staff.Add(new JObject { ["role"] = CastRole, ["grade"] = GuestGrade, ["uuid"] = uuid, ["name"] = accounts.ByUuid(uuid)?.Name ?? "" });
                return dat;
            };
            foreach (var path in new[] { "thumbnail/upload", "thumbnail/delete" })
            {
                var stored = json[path];
                json[path] = f =>
                {
                    var dat = stored(f);
                    string uuid = accounts.Of(f)?.Uuid;
                    if (dat != null) lock (profileGate) faceVersions[uuid] = faceVersions.TryGetValue(uuid, out var v) ? v + 1 : 1;
                    return dat;
                };
            }
            var profile = json["my/profile"];
            json["my/profile"] = f =>
            {
                var dat = profile(f);
                lock (profileGate)
                    if (dat != null) dat["faceIconVersion"] = faceVersions.TryGetValue((string)dat["characterUuid"], out var v) ? v.ToString() : "";
                return dat;
            };
            json["room_cast/appointment"] = f => Cast(f, true);
            json["room_cast/dismissal"] = f => Cast(f, false);
        }

        /// <summary>The room the account is joined to now (its latest room/allow, while it is in that room's world); else null.</summary>
        string RoomIn(Account a)
        {
            string room;
            lock (profileGate) if (a == null || !roomOf.TryGetValue(a.Uuid, out room)) return null;
            return usersIn((ulong)(int)Room(room)["roomId"]).Contains((ulong)a.CharacterId) ? room : null;
        }

        JToken RoomInfo(string room) { return json["room/info"](new Dictionary<string, string> { ["room_uuid"] = room })["room"]; }

        /// <summary>Appoints (on) or dismisses the target as a cast of the asker's room; refused (null) as the rules above say, or when it changes nothing.</summary>
        JObject Cast(Dictionary<string, string> f, bool on)
        {
            var me = accounts.Of(f);
            var target = accounts.ByUuid(Get(f, "target_character_uuid"));
            string room = RoomIn(me);
            if (target == null || target == me || room == null || RoomIn(target) != room) return null;
            if (!((JArray)RoomInfo(room)["staffCharacters"]).Any(s => (string)s["uuid"] == me.Uuid && (int)s["grade"] >= StaffGrade)) return null;
            lock (profileGate)
            {
                if (!castsOf.TryGetValue(room, out var casts)) castsOf[room] = casts = new HashSet<string>();
                return (on ? casts.Add(target.Uuid) : casts.Remove(target.Uuid)) ? new JObject() : null;
            }
        }
    }
}
