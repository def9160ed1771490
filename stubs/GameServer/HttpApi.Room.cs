// Stand-in for the game's web API, the room menus' part: tickets linked by code and the events and areas they open,
// tips given in a room, the emotes every account is given (their motions served as bundles), emote shortcuts,
// thumbnails, the PDF/image share state of a room's gimmicks and the files uploaded to them (set by
// HttpApi.GimmickContent.cs), intercoms, booth items and mission points and rankings (a ranking made by
// mission/ranking/create also goes to the room's members as world message 7, which fills the world's ranking boards).
// Everything is kept in memory per account (the form's character_uuid, else the latest login) and computed from the
// requests.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Newtonsoft.Json.Linq;

namespace GameServer
{
    public sealed partial class HttpApi
    {
        readonly object roomGate = new object();
        // ticket code -> event id; account uuid -> events it linked
        readonly Dictionary<string, int> linkedCodes = new Dictionary<string, int>();
        readonly Dictionary<string, List<int>> ticketsOf = new Dictionary<string, List<int>>();
        // event id -> its first day (Japan time, as the client reads event dates): the day its first code was linked
        readonly Dictionary<int, DateTime> eventStart = new Dictionary<int, DateTime>();
        const int EventDays = 30;
        // room uuid + target uuid -> tips received there
        readonly Dictionary<string, int> tips = new Dictionary<string, int>();
        readonly Dictionary<string, int[]> shortcuts = new Dictionary<string, int[]>();
        readonly Dictionary<string, byte[]> thumbnails = new Dictionary<string, byte[]>();
        // room id + gimmick name -> who shares (uuid) and how; uploaded files by path
        readonly Dictionary<string, JObject> shares = new Dictionary<string, JObject>();
        readonly Dictionary<string, byte[]> uploads = new Dictionary<string, byte[]>();
        // event/room + ranking key -> character uuid -> points
        readonly Dictionary<string, List<JObject>> boothItems = new Dictionary<string, List<JObject>>();
        readonly Dictionary<string, Dictionary<string, int>> missionPoints = new Dictionary<string, Dictionary<string, int>>();
        // the world message that tells a room's members a ranking made for it
        const ushort WorldMessageRanking = 7;

        // The emotes and poses every account is given (the emote master's ids and bundle names); each one's motion is
        // served as the bundle emote/<bundle name> holding one clip of that name, no curves.
        static readonly Dictionary<int, string> GivenEmotes = new Dictionary<int, string>
        {
            [1900001] = "emote_01", [1900002] = "emote_02", [1900006] = "emote_06", [1900007] = "emote_07", [1900009] = "emote_09",
            [1940001] = "pose_01", [1940002] = "pose_02",
        };
        // The voice emotes' motion, played while a user speaks (owned by none).
        static readonly string[] VoiceEmotes = { "voice_01" };

        partial void AddRoomAnswers()
        {
            foreach (var bundle in GivenEmotes.Values.Concat(VoiceEmotes))
                Bundles.Add("emote/" + bundle, new JObject { ["Assets/Emote/" + bundle + ".anim"] = AssetBundles.Asset(new JObject { ["m_Script"] = "UnityEngine.AnimationClip" }) });
            json["ticket/code/link"] = LinkTicketCode;
            json["ticket/bought_list"] = f => WithAccount(f, a => new JObject
            {
                ["eventTicketOfficialInfos"] = new JArray(), ["eventTicketOrganizationInfos"] = new JArray(),
                ["eventTicketExamInfos"] = new JArray(), ["eventTicketBoughtInfos"] = new JArray(TicketsOf(a).Select(EventTicket)),
            });
            // Organizations this stand-in keeps have no tickets of their own.
            json["ticket/organization_list"] = f => new JObject
            {
                ["eventTicketOfficialInfos"] = new JArray(), ["eventTicketOrganizationInfos"] = new JArray(),
                ["eventTicketExamInfos"] = new JArray(), ["eventTicketBoughtInfos"] = new JArray(),
            };
            json["ticket/check"] = f => WithAccount(f, a => new JObject { ["haveTicket"] = TicketsOf(a).Contains(Int(f, "event_id")) });
            json["ticket/event_info"] = TicketEventInfo;
            json["tip/use"] = UseTip;
            json["emote/shortcut/update"] = f => WithAccount(f, a =>
            {
                lock (roomGate) shortcuts[a.Uuid] = new[] { Int(f, "shortcut1_id"), Int(f, "shortcut2_id"), Int(f, "shortcut3_id") };
                return new JObject();
            });
            // A character's thumbnail (its face image) is served as thumbnail/user/<character uuid>.
            // The emote list (the world's answer) carries the shortcuts kept here.
            if (json.TryGetValue("emote/list", out var emoteList))
                json["emote/list"] = f =>
                {
                    var list = emoteList(f);
                    var a = accounts.Of(f);
                    lock (roomGate)
                        if (list != null && a != null && shortcuts.TryGetValue(a.Uuid, out var s))
                            list["shortcut"] = new JObject { ["shortcut1Id"] = s[0], ["shortcut2Id"] = s[1], ["shortcut3Id"] = s[2] };
                    return list;
                };
            json["thumbnail/upload"] = f => WithAccount(f, a => { lock (roomGate) thumbnails["user/" + a.Uuid] = Latin1(Get(f, "image.file")); return new JObject(); });
            json["thumbnail/delete"] = f => WithAccount(f, a => { lock (roomGate) thumbnails.Remove("user/" + a.Uuid); return new JObject(); });
            files["thumbnail/"] = (rest, f) => { lock (roomGate) return thumbnails.TryGetValue(Uri.UnescapeDataString(rest), out var b) ? b : null; };
            json["gimmick_content/share_pdf/play"] = f => WithAccount(f, a => SharePlay(f, a, "pdf"));
            json["gimmick_content/share_pdf/status"] = f => ShareStatus(f, "pdf");
            json["gimmick_content/share_pdf/stop"] = f => WithAccount(f, a => ShareStop(f, a, "pdf"));
            // Files are downloaded from gimmick_content/download/: PDFs under pdf/<path>, images at <path>,
            // thumbnails under thumbnail/<number>/<path>.
            json["gimmick_content/upload/pdf"] = f =>
            {
                string path = ContentPath(f, Int(f, "content_number"), "pdf");
                Store("pdf/" + path, f, "pdf_file");
                return new JObject { ["roomId"] = Int(f, "room_id"), ["contentNumber"] = Int(f, "content_number"), ["gimmickName"] = Get(f, "gimmick_name"), ["path"] = path };
            };
            json["gimmick_content/upload/pdf/thumbnail"] = f =>
            {
                string path = ContentPath(f, Int(f, "content_number"), "pdf");
                Store("thumbnail/" + Int(f, "thumbnail_number") + "/" + path, f, "binary_file");
                return new JObject { ["path"] = path, ["serverTime"] = Now(), ["result"] = "OK" };
            };
            files["gimmick_content/download/"] = (rest, f) => { lock (roomGate) return uploads.TryGetValue(Uri.UnescapeDataString(rest), out var b) ? b : null; };
            // A room has one intercom, the world's, open all day; its staff is the room's first member (the booth's host).
            json["intercom/info"] = f => new JObject
            {
                ["intercomList"] = new JArray(new JObject
                {
                    ["intercomName"] = WorldIntercom, ["startTime"] = "0:00", ["endTime"] = "0:00",
                    ["characterUuidList"] = new JArray(UuidsIn(Int(f, "room_id")).Take(1)),
                }),
            };
            json["intercom/my_info"] = f => WithAccount(f, a => new JObject
            {
                ["intercomName"] = UuidsIn(Int(f, "room_id")).FirstOrDefault() == a.Uuid ? WorldIntercom : "",
            });
            // Booth items a user picked up at an event (the purchase history): each gets an image id of its own.
            json["booth/item/add"] = f => WithAccount(f, a =>
            {
                var item = new JObject
                {
                    ["item_id"] = Int(f, "item_id"), ["sort_no"] = Int(f, "sort_no"), ["is_adult"] = Int(f, "is_adult"),
                    ["item_image_id"] = Get(f, "room_id") + "/" + Uri.EscapeDataString(Get(f, "gimmick_name")) + "/" + Int(f, "item_id"),
                };
                lock (roomGate)
                {
                    string key = a.Uuid + "/" + Get(f, "event_id");
                    if (!boothItems.TryGetValue(key, out var list)) boothItems[key] = list = new List<JObject>();
                    list.RemoveAll(x => (int)x["item_id"] == (int)item["item_id"]);
                    list.Add(item);
                }
                return item;
            });
            json["booth/item/list"] = f => WithAccount(f, a =>
            {
                lock (roomGate)
                    return new JObject { ["items"] = new JArray(boothItems.TryGetValue(a.Uuid + "/" + Get(f, "event_id"), out var list) ? list.OrderBy(x => (int)x["sort_no"]) : Enumerable.Empty<JObject>()) };
            });
            json["mission/update"] = MissionUpdate;
            json["mission/list"] = f => WithAccount(f, a =>
            {
                string prefix = MissionPrefix(f);
                lock (roomGate)
                    return new JObject { ["missionList"] = new JArray(missionPoints.Where(kv => kv.Key.StartsWith(prefix) && kv.Value.ContainsKey(a.Uuid))
                        .Select(kv => new JObject { ["key"] = kv.Key.Substring(prefix.Length), ["subKey"] = "", ["point"] = kv.Value[a.Uuid], ["count"] = 1 })) };
            });
            json["mission/ranking/get"] = f => WithAccount(f, a => new JObject { ["ranking"] = Ranking(f, Get(f, "ranking_key"), a) });
            json["mission/ranking/list"] = f => WithAccount(f, a =>
            {
                string prefix = MissionPrefix(f);
                List<string> keys;
                lock (roomGate) keys = missionPoints.Keys.Where(k => k.StartsWith(prefix)).Select(k => k.Substring(prefix.Length)).ToList();
                return new JObject { ["rankings"] = new JArray(keys.Select(k => Ranking(f, k, a))) };
            });
            json["mission/ranking/create"] = f =>
            {
                // The points of the listed keys, summed per character, ranked; the room's members are sent it as well.
                var keys = Get(f, "keys").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                var sum = new Dictionary<string, int>();
                lock (roomGate)
                    foreach (var k in keys)
                        if (missionPoints.TryGetValue(MissionPrefix(f) + k, out var p))
                            foreach (var kv in p) sum[kv.Key] = (sum.TryGetValue(kv.Key, out var s) ? s : 0) + kv.Value;
                var list = Ranked(sum).Select(e => new JObject { ["name"] = e["name"], ["point"] = e["point"], ["rank"] = e["rank"] });
                var ranking = new JObject { ["key"] = Get(f, "ranking_key"), ["list"] = new JArray(list) };
                WorldMessage?.Invoke((ulong)Int(f, "room_id"), WorldMessageRanking, Encoding.UTF8.GetBytes(ranking.ToString(Newtonsoft.Json.Formatting.None)));
                return new JObject { ["ranking"] = ranking };
            };
        }

        static int Int(Dictionary<string, string> f, string key) { return int.TryParse(Get(f, key), out var v) ? v : 0; }

        static byte[] Latin1(string text) { return Encoding.GetEncoding(28591).GetBytes(text); }

        static long Now() { return DateTimeOffset.UtcNow.ToUnixTimeSeconds(); }

        List<int> TicketsOf(Account a)
        {
            lock (roomGate)
            {
                if (!ticketsOf.TryGetValue(a.Uuid, out var list)) ticketsOf[a.Uuid] = list = new List<int>();
                return list.ToList();
            }
        }

        /// <summary>The event a ticket code opens: its number follows from the code.</summary>
        static int EventOf(string code) { return 1 + (int)((uint)code.Aggregate(7, (h, ch) => h * 31 + char.ToUpperInvariant(ch)) % 100000); }

        /// <summary>An event and its one area, a room (and its world) whose UUID follows from the event's number (the night hall's event also has the night hall, HttpApi.World.Change.cs); it runs for EventDays from its first day, the day before the one it is first asked for (Japan time), so it has begun whichever zone a reader takes its dates in.</summary>
        JObject EventTicket(int eventId)
        {
            DateTime start;
            lock (roomGate) if (!eventStart.TryGetValue(eventId, out start)) eventStart[eventId] = start = DateTime.UtcNow.AddHours(9).Date.AddDays(-1);
            // A link's event (ServiceSeed.json) has the room its link names.
            string uuid = (string)SeedEvent("eventId", eventId)?["roomUuid"] ?? "00000000-0000-5000-8000-" + eventId.ToString("D12");
            var room = Room(uuid);
            var area = new JObject
            {
                ["binaryCode"] = room["binaryCode"], ["binaryVersion"] = room["binaryVersion"], ["id"] = eventId, ["name"] = "area " + eventId, ["description"] = "",
                ["thumbnailBinaryCode"] = "", ["roomUuid"] = uuid, ["isOfficialWorld"] = true, ["isParallel"] = false,
                ["needPassword"] = RoomPassword(uuid) != null, ["roomPassword"] = "", ["joinNum"] = room["roomJoinRealNum"], ["joinRealNum"] = room["roomJoinRealNum"],
                ["joinMax"] = RoomCapacity, ["parallelInfos"] = new JArray(), ["isUseDefaultAvatar"] = true, ["eventAvatarInfos"] = new JArray(),
                ["nearCastRanges"] = new JArray(), ["roomId"] = room["roomId"], ["nearDistance"] = NearDistance, ["farDistance"] = FarDistance,
            };
            return new JObject
            {
                ["eventId"] = eventId, ["name"] = "event " + eventId, ["description"] = "", ["thumbnailBinaryCode"] = "",
                ["isUseCamera"] = true, ["isProfileExchange"] = true, ["eventStatus"] = 0, ["periodSetting"] = 0,
                ["startDate"] = start.ToString("yyyy-MM-dd HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture), ["endDate"] = start.AddDays(EventDays).ToString("yyyy-MM-dd HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture),
                ["enabledDevicePC"] = true, ["enabledDeviceSmartPhone"] = true, ["joinTotal"] = room["roomJoinRealNum"],
                ["eventAreaInfos"] = WithNightHall(eventId, area),
            };
        }

        JToken SeedEvent(string key, JToken value) { return (serviceSeed["events"] as JArray ?? new JArray()).FirstOrDefault(e => JToken.DeepEquals(e[key], value)); }

        /// <summary>The event the guest's link names (event_code), whose ticket the guest holds from now on; null for none.</summary>
        JObject GuestTicket(Dictionary<string, string> f)
        {
            var a = accounts.Of(f);
            var ev = SeedEvent("eventCode", Get(f, "event_code"));
            if (a == null || ev == null) return null;
            lock (roomGate)
            {
                if (!ticketsOf.TryGetValue(a.Uuid, out var list)) ticketsOf[a.Uuid] = list = new List<int>();
                if (!list.Contains((int)ev["eventId"])) list.Add((int)ev["eventId"]);
            }
            return EventTicket((int)ev["eventId"]);
        }

        JObject LinkTicketCode(Dictionary<string, string> f)
        {
            var a = accounts.Of(f);
            string code = Get(f, "ticket_code");
            if (a == null) return null;
            // A code of letters and digits links once, to the account that entered it first; else an error.
            if (code.Length < 4 || !code.All(char.IsLetterOrDigit)) return null;
            int eventId;
            lock (roomGate)
            {
                if (linkedCodes.ContainsKey(code.ToUpperInvariant())) return null;
                eventId = EventOf(code);
                linkedCodes[code.ToUpperInvariant()] = eventId;
                if (!ticketsOf.TryGetValue(a.Uuid, out var list)) ticketsOf[a.Uuid] = list = new List<int>();
                if (!list.Contains(eventId)) list.Add(eventId);
            }
            var ticket = EventTicket(eventId);
            var area = (JObject)ticket["eventAreaInfos"][0];
            return new JObject
            {
                ["eventTicketInfo"] = ticket, ["loginRoomId"] = area["roomId"].ToString(), ["loginRoomUuid"] = area["roomUuid"],
                ["loginAvatarId"] = "", ["loginAvatarBinaryCode"] = "",
            };
        }

        JObject UseTip(Dictionary<string, string> f)
        {
            var a = accounts.Of(f);
            string target = Get(f, "target_character_uuid");
            if (a == null || accounts.ByUuid(target) == null) return null;
            lock (roomGate)
            {
                string key = Get(f, "room_uuid") + "/" + target;
                tips[key] = (tips.TryGetValue(key, out var n) ? n : 0) + 1;
                return new JObject { ["tipValue"] = tips[key] };
            }
        }

        /// <summary>UUIDs of the characters joined to the room of this number now.</summary>
        List<string> UuidsIn(int roomId)
        {
            return usersIn((ulong)roomId).Select(id => accounts.ByCharacterId(id)?.Uuid).Where(u => u != null).ToList();
        }

        static string ShareKey(Dictionary<string, string> f, string kind) { return kind + "/" + Get(f, "room_id") + "/" + Get(f, "gimmick_name"); }

        JObject SharePlay(Dictionary<string, string> f, Account a, string kind)
        {
            lock (roomGate) shares[ShareKey(f, kind)] = new JObject { ["status"] = 1, ["shareCharacterUuid"] = a.Uuid, ["shareType"] = Int(f, "share_type") };
            return new JObject();
        }

        JObject ShareStatus(Dictionary<string, string> f, string kind)
        {
            lock (roomGate)
            {
                shares.TryGetValue(ShareKey(f, kind), out var s);
                return new JObject
                {
                    ["status"] = s == null ? 0 : 1, ["shareCharacterUuid"] = s?["shareCharacterUuid"] ?? "",
                    ["resolutionWidth"] = 0, ["resolutionHeight"] = 0, ["cameraFlip"] = 0,
                };
            }
        }

        JObject ShareStop(Dictionary<string, string> f, Account a, string kind)
        {
            // Only the one sharing stops the share.
            string result;
            lock (roomGate)
            {
                var key = ShareKey(f, kind);
                bool own = shares.TryGetValue(key, out var s) && (string)s["shareCharacterUuid"] == a.Uuid;
                if (own) shares.Remove(key);
                result = own ? "OK" : "NG";
            }
            return new JObject { ["result"] = result, ["serverTime"] = Now() };
        }

        static string ContentPath(Dictionary<string, string> f, int content, string kind)
        {
            return Get(f, "room_id") + "/" + Uri.EscapeDataString(Get(f, "gimmick_name")) + "/" + content + "/" + kind;
        }

        void Store(string key, Dictionary<string, string> f, string field)
        {
            lock (roomGate) uploads[key] = Latin1(Get(f, field + ".file"));
        }

        JObject MissionUpdate(Dictionary<string, string> f)
        {
            var a = accounts.Of(f);
            if (a == null) return null;
            // point_type 0 adds the points, any other sets them; the result is kept within the limits given.
            string key = MissionPrefix(f) + Get(f, "key");
            int point;
            lock (roomGate)
            {
                if (!missionPoints.TryGetValue(key, out var p)) missionPoints[key] = p = new Dictionary<string, int>();
                p.TryGetValue(a.Uuid, out point);
                point = Int(f, "point_type") == 0 ? point + Int(f, "point") : Int(f, "point");
                if (f.ContainsKey("point_limit") && Int(f, "point_limit") > 0) point = Math.Min(point, Int(f, "point_limit"));
                if (f.ContainsKey("point_min_limit")) point = Math.Max(point, Int(f, "point_min_limit"));
                p[a.Uuid] = point;
            }
            return new JObject { ["info"] = new JObject { ["subKey"] = Get(f, "sub_key"), ["point"] = point, ["count"] = 1 } };
        }

        /// <summary>Entries by points, highest first, rank 1 up (equal points share a rank).</summary>
        List<JObject> Ranked(Dictionary<string, int> points)
        {
            var list = new List<JObject>();
            int rank = 0, last = int.MinValue, i = 0;
            foreach (var kv in points.OrderByDescending(kv => kv.Value))
            {
                i++;
                if (kv.Value != last) { rank = i; last = kv.Value; }
                list.Add(new JObject { ["characterUuid"] = kv.Key, ["name"] = accounts.ByUuid(kv.Key)?.Name ?? "", ["point"] = kv.Value, ["rank"] = rank });
            }
            return list;
        }

        /// <summary>Where the request's event and room keep their mission points: the start of each mission key.</summary>
        static string MissionPrefix(Dictionary<string, string> f) { return Get(f, "event_id") + "/" + Get(f, "room_id") + "/"; }

        JObject Ranking(Dictionary<string, string> f, string rankingKey, Account a)
        {
            Dictionary<string, int> points;
            lock (roomGate)
                points = missionPoints.TryGetValue(MissionPrefix(f) + rankingKey, out var p)
                    ? new Dictionary<string, int>(p) : new Dictionary<string, int>();
            var list = Ranked(points);
            return new JObject
            {
                ["key"] = rankingKey, ["list"] = new JArray(list),
                ["self"] = list.FirstOrDefault(e => (string)e["characterUuid"] == a.Uuid),
            };
        }
    }
}
