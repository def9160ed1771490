// Stand-in for the game's web API, staff area: an event's staff and the edit menu they open. A token an event gave
// to staff (ServiceSeed.json's event "staff": the token, and the role and grade it gives) makes the account that logs
// in with it from the event's link (login_web_token's web_token) staff of the event's room, listed by room/info as
// the room's staffCharacters. The edit menu's no-speaking areas: gimmick_content/voice_chat/update switches them on
// or off for the room its sender is staff of and joined to; the room's gimmick list (gimmick_content/list) carries
// their state, and the room's members are told the change as a world message (type 8).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Newtonsoft.Json.Linq;

namespace GameServer
{
    public sealed partial class HttpApi
    {
        const ushort WorldMessageSpeakerAreas = 8;
        // room uuid -> account uuid -> its staff entry (role, grade); room id -> no-speaking area name -> enabled (1 or 0)
        readonly Dictionary<string, Dictionary<string, JToken>> staffOf = new Dictionary<string, Dictionary<string, JToken>>();
        readonly Dictionary<int, Dictionary<string, int>> speakerAreas = new Dictionary<int, Dictionary<string, int>>();
        /// <summary>Sends a world message (its type and UTF-8 text) to the members of a realtime room.</summary>
        public Action<ulong, ushort, byte[]> WorldMessage;

        partial void AddStaffAnswers()
        {
            var login = json["login_web_token"];
            json["login_web_token"] = f =>
            {
                var dat = login(f);
                foreach (var ev in serviceSeed["events"] as JArray ?? new JArray())
                    foreach (var staff in (ev["staff"] ?? new JArray()).Where(s => (string)s["token"] == Get(f, "web_token")))
                        lock (staffOf)
                        {
                            string room = (string)ev["roomUuid"];
                            if (!staffOf.ContainsKey(room)) staffOf[room] = new Dictionary<string, JToken>();
                            staffOf[room][(string)dat["characterUuid"]] = staff;
                        }
                return dat;
            };
            var info = json["room/info"];
            json["room/info"] = f =>
            {
                var dat = info(f);
                dat["room"]["staffCharacters"] = StaffIn((string)dat["room"]["roomUuid"]);
                return dat;
            };
            var gimmicks = json["gimmick_content/list"];
            json["gimmick_content/list"] = f =>
            {
                var dat = gimmicks(f);
                lock (speakerAreas)
                    if (dat != null && speakerAreas.TryGetValue(Int(f, "room_id"), out var areas))
                        dat["gimmickVoiceChatArea"] = SpeakerAreas(areas);
                return dat;
            };
            json["gimmick_content/voice_chat/update"] = f => WithAccount(f, a => UpdateSpeakerAreas(f, a));
        }

        /// <summary>The room's staff in the client's form (role, grade, uuid, name).</summary>
        JArray StaffIn(string roomUuid)
        {
            var list = new JArray();
            lock (staffOf)
                if (staffOf.TryGetValue(roomUuid, out var staff))
                    foreach (var kv in staff)
                        list.Add(new JObject { ["role"] = kv.Value["role"], ["grade"] = kv.Value["grade"], ["uuid"] = kv.Key, ["name"] = accounts.ByUuid(kv.Key)?.Name ?? "" });
            return list;
        }

        static JArray SpeakerAreas(IEnumerable<KeyValuePair<string, int>> areas)
        {
            return new JArray(areas.Select(kv => new JObject { ["gimmickName"] = kv.Key, ["isEnable"] = kv.Value }));
        }

        /// <summary>The sender's changes ({"list":[{gimmick_name, is_enable}]}) to the room it is staff of and joined to; none: refused.</summary>
        JObject UpdateSpeakerAreas(Dictionary<string, string> f, Account a)
        {
            int room;
            lock (staffOf)
                room = staffOf.Where(s => s.Value.ContainsKey(a.Uuid)).Select(s => (int)Room(s.Key)["roomId"])
                    .FirstOrDefault(id => usersIn((ulong)id).Contains((ulong)a.CharacterId));
            if (room == 0) return null;
            var changed = new Dictionary<string, int>();
            foreach (var area in JObject.Parse(Get(f, "list"))["list"] ?? new JArray()) changed[(string)area["gimmick_name"]] = (int)area["is_enable"];
            lock (speakerAreas)
            {
                if (!speakerAreas.ContainsKey(room)) speakerAreas[room] = new Dictionary<string, int>();
                foreach (var kv in changed) speakerAreas[room][kv.Key] = kv.Value;
            }
            string message = new JObject { ["gimmickVoiceChatArea"] = SpeakerAreas(changed) }.ToString(Newtonsoft.Json.Formatting.None);
            WorldMessage?.Invoke((ulong)room, WorldMessageSpeakerAreas, Encoding.UTF8.GetBytes(message));
            return new JObject();
        }
    }
}
