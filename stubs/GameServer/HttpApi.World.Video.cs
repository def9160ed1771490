// Stand-in for the game's web API, world area: the served world's video monitor (see WorldBundle in HttpApi.World.cs)
// and the room's monitor list behind it. The monitor is a web video player whose screen hangs 15 m ahead of the spawn,
// 3 m up, with its play area (a trigger box from behind the spawn to the screen): a user in the area sees it play. Each
// room's list (monitor/list) names the video its monitor plays: one this stand-in serves (video/<name>.mp4, a blank
// movie of one minute: its header and no frames), on demand, playing since the list was first asked for; monitor/status
// tells how far it has played. The room's operator changes the list (monitor/update: the monitor's new URL, as the
// operator's console does); the room's members are told by world messages: the reload (type 0) with the new URL,
// then the play (type 2) with the time all start it at. No art.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Newtonsoft.Json.Linq;

namespace GameServer
{
    public sealed partial class HttpApi
    {
        /// <summary>The world's video monitor: its name to the room's monitor list.</summary>
        const string VideoMonitor = "Monitor";
        const ushort WorldMessageVideoReload = 0, WorldMessageVideoPlay = 2;
        /// <summary>Seconds between a play's message and its start, so every member has it first.</summary>
        const int VideoSyncDelay = 3;
        // room id -> monitor name -> what it plays (URL, stream type, status 1 playing, start and sync times in Unix seconds)
        readonly Dictionary<int, Dictionary<string, JObject>> monitors = new Dictionary<int, Dictionary<string, JObject>>();

        /// <summary>The video this stand-in serves a room's monitor at first.</summary>
        string FirstVideoUrl => WebViewServerUrl + "video/monitor-1.mp4";

        partial void AddWorldVideoAnswers()
        {
            files["video/"] = (name, f) => name.EndsWith(".mp4") ? BlankMovie(60) : null;
            json["monitor/list"] = f => new JObject
            {
                ["list"] = new JArray(MonitorsOf(Int(Get(f, "room_id"))).Select(kv => new JObject
                {
                    ["monitorId"] = kv.Key, ["status"] = kv.Value["status"], ["streamType"] = kv.Value["streamType"], ["windowsUrl"] = kv.Value["url"],
                })),
            };
            json["monitor/status"] = f =>
            {
                var monitor = MonitorsOf(Int(Get(f, "room_id"))).FirstOrDefault(kv => kv.Key == Get(f, "monitor_name")).Value;
                if (monitor == null) return null;
                return new JObject { ["status"] = monitor["status"], ["nowTime"] = UnixNow(), ["startTime"] = monitor["startTime"], ["syncTime"] = monitor["syncTime"] };
            };
            json["monitor/update"] = UpdateMonitor;
        }

        static long UnixNow() { return DateTimeOffset.UtcNow.ToUnixTimeSeconds(); }

        /// <summary>The room's monitors, the world's one playing the first video since the room's list was first asked for.</summary>
        Dictionary<string, JObject> MonitorsOf(int room)
        {
            lock (monitors)
            {
                if (!monitors.TryGetValue(room, out var list))
                {
                    long now = UnixNow();
                    monitors[room] = list = new Dictionary<string, JObject>
                    {
                        [VideoMonitor] = new JObject { ["url"] = FirstVideoUrl, ["streamType"] = 1, ["status"] = 1, ["startTime"] = now, ["syncTime"] = now },
                    };
                }
                return list.ToDictionary(kv => kv.Key, kv => (JObject)kv.Value.DeepClone());
            }
        }

        /// <summary>The operator's change (room_id, monitor_name, windows_url): the monitor plays the new URL from its
        /// start, for all at once; the room is told to reload it, then to play it. An unknown monitor: refused.</summary>
        JObject UpdateMonitor(Dictionary<string, string> f)
        {
            int room = Int(Get(f, "room_id"));
            string name = Get(f, "monitor_name"), url = Get(f, "windows_url");
            if (!MonitorsOf(room).ContainsKey(name) || url == "") return null;
            long sync = UnixNow() + VideoSyncDelay;
            lock (monitors) monitors[room][name] = new JObject { ["url"] = url, ["streamType"] = 1, ["status"] = 1, ["startTime"] = sync, ["syncTime"] = sync };
            log("monitor " + room + "/" + name + " now plays " + url);
            var reload = new JObject { ["monitor_name"] = name, ["stream_type"] = 1, ["windows_url"] = url, ["mac_url"] = url, ["ios_url"] = url, ["android_url"] = url };
            var play = new JObject
            {
                ["event_id"] = EventOfRoom(room), ["room_id"] = room, ["monitor_name"] = name, ["status"] = 1,
                ["start_time"] = sync, ["pause_time"] = 0, ["length"] = 0, ["sync_time"] = sync,
            };
            WorldMessage?.Invoke((ulong)room, WorldMessageVideoReload, Encoding.UTF8.GetBytes(reload.ToString(Newtonsoft.Json.Formatting.None)));
            WorldMessage?.Invoke((ulong)room, WorldMessageVideoPlay, Encoding.UTF8.GetBytes(play.ToString(Newtonsoft.Json.Formatting.None)));
            return new JObject();
        }

        /// <summary>The event whose room this is (ServiceSeed.json), else 0 (a room outside any event).</summary>
        int EventOfRoom(int room)
        {
            var ev = (serviceSeed["events"] as JArray ?? new JArray()).FirstOrDefault(e => (int)Room((string)e["roomUuid"])["roomId"] == room);
            return ev == null ? 0 : (int)ev["eventId"];
        }

        /// <summary>A blank MP4 movie of the given seconds: its file type and its movie header, no tracks.</summary>
        static byte[] BlankMovie(int seconds)
        {
            var movie = new List<byte>();
            void U32(uint v) { movie.AddRange(new[] { (byte)(v >> 24), (byte)(v >> 16), (byte)(v >> 8), (byte)v }); }
            void Box(string type, uint size) { U32(size); movie.AddRange(Encoding.ASCII.GetBytes(type)); }
            Box("ftyp", 16); movie.AddRange(Encoding.ASCII.GetBytes("isom")); U32(0);
            Box("moov", 8 + 108); Box("mvhd", 108);
            U32(0); U32(0); U32(0);                       // version 0, no flags; creation and modification times
            U32(1000); U32((uint)seconds * 1000);         // time scale (ms) and duration
            U32(0x00010000); movie.AddRange(new byte[] { 1, 0 }); movie.AddRange(new byte[10]);   // rate 1.0, volume 1.0, reserved
            foreach (var m in new uint[] { 0x10000, 0, 0, 0, 0x10000, 0, 0, 0, 0x40000000 }) U32(m);   // unity matrix
            movie.AddRange(new byte[24]); U32(1);         // pre-defined; next track id
            return movie.ToArray();
        }

        /// <summary>The world's monitor: the player (named to the list as "Monitor") with its screen and its play area.</summary>
        static JObject VideoMonitorNode()
        {
            return Node(VideoMonitor, new JArray(Placed(0, 0, 15), Component("IwSdk.Component.Gimmick.Gadget.IW_WebVideoPlayer", new JObject { ["monitorName_"] = VideoMonitor })),
                Node("Screen", new JArray(Placed(0, 3, 0), Component("UnityEngine.MeshRenderer"), Box(0, 0, 0, 4, 2.25f))),
                Node("Area", new JArray(Component("IwSdk.Component.Area.IW_WebVideoPlayerArea", null, new JObject { ["webVideoPlayer_"] = VideoMonitor }),
                    Component("UnityEngine.BoxCollider", JObject.FromObject(new { m_IsTrigger = true, m_Center = new { x = 0, y = 1.5f, z = -10 }, m_Size = new { x = 12, y = 3, z = 24 } })))));
        }
    }
}
