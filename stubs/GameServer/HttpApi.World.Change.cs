// Stand-in for the game's web API, world area: the served world's world gate and the second world it leads to (the world is
// in HttpApi.World.cs). The gate is a button whose press changes the user's world to the night hall, the second area of
// the first event ServiceSeed.json lists (event_0001): a room of its own (room/info names that event and the night world)
// showing the night world, a plain world whose NACHour flag (a late-night world) has the client ask the user's age once.
// A user holding the event's ticket goes straight in; one without it (entered without a ticket, a room outside any event)
// is shown the event and its area first (ticket/event_info: the event, whether the user holds its ticket, its ticket
// page) and stays out: ticket/check answers from the tickets the user holds, and buying one is billing, which this
// stand-in answers as unpaid. No art.
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace GameServer
{
    public sealed partial class HttpApi
    {
        /// <summary>The night hall's room and the night world it shows: its binary code and version.</summary>
        public const string NightHallRoomUuid = "7a2d3b5f-1c2e-5f8b-8d4a-3e9f5c7b2d02";
        public const string NightWorldBinaryCode = "wld_00000000-0000-4000-8000-000000000002";
        const int NightWorldBinaryVersion = 1;
        /// <summary>The world gate's gimmick name.</summary>
        const string WorldGate = "WorldGate";
        /// <summary>The world attribute flag of a late-night world (IW_WorldAttributeFlag.NACHour).</summary>
        const int NACHourFlag = 1 << 2;

        /// <summary>The event the night hall belongs to: the first event the service seed lists (0 for none).</summary>
        int NightHallEventId => (int?)(serviceSeed?["events"] as JArray)?.FirstOrDefault()?["eventId"] ?? 0;

        /// <summary>A room as Room makes it; the night hall's names its event and the night world.</summary>
        JObject InNightHall(string uuid, JObject room)
        {
            if (uuid != NightHallRoomUuid) return room;
            room["roomName"] = "Night hall";
            room["binaryCode"] = NightWorldBinaryCode;
            room["binaryVersion"] = NightWorldBinaryVersion;
            room["eventId"] = NightHallEventId;
            return room;
        }

        /// <summary>An event's areas: its entrance and, for the night hall's event, the night hall after it.</summary>
        JArray WithNightHall(int eventId, JObject entrance)
        {
            var areas = new JArray(entrance);
            if (eventId != NightHallEventId) return areas;
            var room = Room(NightHallRoomUuid);
            var hall = (JObject)entrance.DeepClone();
            hall["roomUuid"] = NightHallRoomUuid;
            hall["roomId"] = room["roomId"];
            hall["name"] = room["roomName"];
            hall["binaryCode"] = room["binaryCode"];
            hall["binaryVersion"] = room["binaryVersion"];
            hall["joinNum"] = hall["joinRealNum"] = room["roomJoinRealNum"];
            areas.Add(hall);
            return areas;
        }

        /// <summary>ticket/event_info: the event asked for, whether the user holds its ticket, and its ticket page (the
        /// service seed's, none for an event it does not list).</summary>
        JObject TicketEventInfo(Dictionary<string, string> f)
        {
            return WithAccount(f, a => new JObject
            {
                ["haveTicket"] = TicketsOf(a).Contains(Int(f, "event_id")),
                ["ticketURL"] = (string)SeedEvent("eventId", Int(f, "event_id"))?["ticketURL"] ?? "",
                ["eventTicketInfo"] = EventTicket(Int(f, "event_id")),
            });
        }

        /// <summary>The world gate, behind the spawn on the left: pressed, it changes the user's world to the night hall.</summary>
        static JObject WorldGateNode()
        {
            return Pressable(WorldGate, -1.75f, 1.2f, -4.5f, new JArray(),
                Component("IwSdk.Component.Gimmick.Action.IW_GimmickAction_WorldChange", new JObject { ["changeWorldKey_"] = NightHallRoomUuid }));
        }

        /// <summary>The night world: a scene named by its code whose root, the night hall, holds the world (flagged NACHour) and
        /// its parameter, a spawn point and a plain ground.</summary>
        static JObject NightWorldBundle(string code)
        {
            var world = Node("Night Hall", new JArray(
                    Component("IwSdk.Component.Gimmick.World.IW_World", new JObject { ["attributeFlag_"] = NACHourFlag }, new JObject { ["spawnPoints_"] = new JArray("SpawnPoint") }),
                    Component("IwSdk.Component.Gimmick.Gadget.IW_WorldParameter")),
                Node("SpawnPoint", new JArray()),
                Node("Ground", new JArray(Box(0, -0.5f, 0, 200, 1, 200))));
            return new JObject
            {
                ["name"] = code,
                ["scenes"] = new JObject { ["Assets/Worlds/" + code + ".unity"] = world },
            };
        }
    }
}
