// Stand-in for the game's web API: private voice channels (voice/channel/join, leave, list, get),
// kept in memory by channel type, room id and channel id, with the characters in each.
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace GameServer
{
    public sealed class VoiceChannels
    {
        // Join status in the order the client's VoiceChannelJoinStatus names them: Join, Joined, Check.
        const int StatusJoin = 0, StatusJoined = 1, StatusFull = 2;

        sealed class Channel
        {
            public string Type, Room, Id;
            public int Max;
            public readonly List<string> Members = new List<string>();
        }

        readonly List<Channel> channels = new List<Channel>();

        static string Get(Dictionary<string, string> f, string key) { return f.TryGetValue(key, out var v) ? v : ""; }

        Channel Find(Dictionary<string, string> f)
        {
            return channels.FirstOrDefault(c => c.Type == Get(f, "channel_type") && c.Room == Get(f, "room_id") && c.Id == Get(f, "channel_id"));
        }

        public JObject Join(Dictionary<string, string> f, Account a)
        {
            lock (channels)
            {
                var c = Find(f);
                if (c == null)
                {
                    int.TryParse(Get(f, "join_max"), out int max);
                    channels.Add(c = new Channel { Type = Get(f, "channel_type"), Room = Get(f, "room_id"), Id = Get(f, "channel_id"), Max = max });
                }
                int status = c.Members.Contains(a.Uuid) ? StatusJoined : c.Max > 0 && c.Members.Count >= c.Max ? StatusFull : StatusJoin;
                if (status == StatusJoin) c.Members.Add(a.Uuid);
                return new JObject { ["status"] = status, ["joinCount"] = c.Members.Count, ["joinMax"] = c.Max };
            }
        }

        public JObject Leave(Dictionary<string, string> f, Account a)
        {
            lock (channels)
            {
                var c = Find(f);
                c?.Members.Remove(a.Uuid);
                if (c != null && c.Members.Count == 0) channels.Remove(c);
                return new JObject { ["status"] = 0 };
            }
        }

        /// <summary>The channels of a room (one channel when channel_id is given).</summary>
        public JObject List(Dictionary<string, string> f)
        {
            lock (channels)
            {
                var list = new JArray();
                foreach (var c in channels.Where(c => c.Type == Get(f, "channel_type") && c.Room == Get(f, "room_id")
                    && (!f.ContainsKey("channel_id") || c.Id == Get(f, "channel_id"))))
                    list.Add(new JObject { ["channelType"] = int.Parse(c.Type), ["channelId"] = c.Id, ["joinCount"] = c.Members.Count, ["joinMax"] = c.Max });
                return new JObject { ["list"] = list };
            }
        }

        /// <summary>The channels a character is in.</summary>
        public JObject Of(string characterUuid)
        {
            lock (channels)
            {
                var list = new JArray();
                foreach (var c in channels.Where(c => c.Members.Contains(characterUuid)))
                    list.Add(new JObject { ["channelType"] = int.Parse(c.Type), ["channelId"] = c.Id });
                return new JObject { ["list"] = list };
            }
        }
    }
}
