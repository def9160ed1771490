// Stand-in for the game's web API, the settings an event's operator makes (ServiceSeed.json's events): a room
// password ("roomPassword": the room of the event needs it; room/info and the event's area say so, room/info giving its
// SHA-256 as the world's room gimmicks compare it, and room/allow refuses a missing or wrong one with -25005) and names
// fixed by the operator ("isNicknameChangeable": false; profile/edit refuses a new name with -15001 for an account that
// came in from that event's link, its latest ticket/guest).
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json.Linq;

namespace GameServer
{
    public sealed partial class HttpApi
    {
        const int WrongRoomPassword = -25005, NicknameFixed = -15001;
        // account uuid -> the event code of its latest ticket/guest
        readonly Dictionary<string, string> linkEventOf = new Dictionary<string, string>();

        partial void AddOperatorAnswers()
        {
            var info = json["room/info"];
            json["room/info"] = f =>
            {
                var dat = info(f);
                string password = RoomPassword((string)dat?["room"]?["roomUuid"]);
                if (password != null)
                {
                    dat["room"]["needPassword"] = true;
                    dat["room"]["roomPassword"] = Sha256(password);
                }
                return dat;
            };
            var allow = json["room/allow"];
            json["room/allow"] = f =>
            {
                string password = RoomPassword(Get(f, "room_uuid"));
                if (password != null && Get(f, "room_password") != password) throw new ApiError(WrongRoomPassword, "room password wrong");
                return allow(f);
            };
            var guest = json["ticket/guest"];
            json["ticket/guest"] = f =>
            {
                var dat = guest(f);
                var a = accounts.Of(f);
                if (dat != null && a != null) lock (linkEventOf) linkEventOf[a.Uuid] = Get(f, "event_code");
                return dat;
            };
            var edit = json["profile/edit"];
            json["profile/edit"] = f =>
            {
                var a = accounts.Of(f);
                string code;
                lock (linkEventOf) linkEventOf.TryGetValue(a?.Uuid ?? "", out code);
                if (f.ContainsKey("name") && Get(f, "name") != a?.Name && (bool?)SeedEvent("eventCode", code ?? "")?["isNicknameChangeable"] == false)
                    throw new ApiError(NicknameFixed, "the event's operator does not allow name changes");
                return edit(f);
            };
        }

        /// <summary>The password of the room an event's operator set one for; null for a room without.</summary>
        string RoomPassword(string roomUuid)
        {
            return (string)SeedEvent("roomUuid", roomUuid ?? "")?["roomPassword"];
        }

        static string Sha256(string text)
        {
            using (var sha = SHA256.Create())
                return string.Concat(sha.ComputeHash(Encoding.UTF8.GetBytes(text)).Select(b => b.ToString("x2")));
        }
    }
}
