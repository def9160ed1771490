// Stand-in for the game's web API, world area: the placeholder world's intercom and ranking gimmicks (the world is in
// HttpApi.World.cs). The intercom is a button in its booth whose press calls the room's intercom (a local notify,
// Interphone, naming it): the room's intercom answers (HttpApi.Room.cs) give the room's intercom its name. The ranking
// is a score button (save data: each press adds 10 points under its key) and a board whose press reads the room's
// ranking of that key and shows it in the ranking window (a save-data ranking, by number). Beside them: a press that
// shows the user's points of the score in the point window (a ranking by points), and a press that has the server rank
// the room by the score (a ranking by who holds the most: mission/ranking/create, whose list the room's members get as
// world message 7) with the world's ranking board above it, which shows that list. They stand 4.5 in front of the
// spawn, the intercom to its left, the score and the board above it to its right, the point and dominant presses and
// the ranking board further right, off the lifts' line. No art.
using Newtonsoft.Json.Linq;

namespace GameServer
{
    public sealed partial class HttpApi
    {
        /// <summary>The world's intercom: the gimmick name the room's intercom goes by.</summary>
        public const string WorldIntercom = "Intercom";
        /// <summary>The key of the world's score, which its ranking ranks.</summary>
        const string ScoreKey = "score";
        /// <summary>The key of the world's dominant ranking, whose list its ranking board shows.</summary>
        const string DominantKey = "dominant";

        /// <summary>A pressable gimmick, its box (0.3 wide, 0.5 high and deep) centred at (x, y, z), with one INTERACT trigger running the action.</summary>
        static JObject Pressable(string name, float x, float y, float z, JArray components, JObject action)
        {
            components.AddFirst(Component("IwSdk.Component.Gimmick.IW_GimmickBase"));
            components.Add(Box(x, y, z, 0.3f, 0.5f, 0.5f));
            return Node(name, components,
                Node("trigger", new JArray(Component("IwSdk.Component.Gimmick.IW_GimmickTriggerCluster", new JObject { ["trigger_"] = 2 })),   // INTERACT
                    Node("action", new JArray(action))));
        }

        /// <summary>The intercom's booth (its staff is called to its place, the spawn) holding the intercom's button.</summary>
        static JObject IntercomBooth()
        {
            return Node("Intercom Booth", new JArray(), Pressable(WorldIntercom, -1.75f, 1.2f, 4.5f, new JArray(),
                Component("IwSdk.Component.Gimmick.Action.IW_GimmickAction_LocalNotify", new JObject
                {
                    ["NotifyType"] = 7,   // Interphone
                    ["parameters_"] = new JArray(new JObject { ["Name"] = "InterphoneName", ["StringParams"] = new JArray(WorldIntercom) }),
                })));
        }

        /// <summary>The score button: its save data, to which each press adds 10 points (up to 100).</summary>
        static JObject ScoreButton()
        {
            return Pressable("Score", 1.75f, 1.2f, 4.5f,
                new JArray(Component("IwSdk.Component.SaveData.IW_SaveData", JObject.Parse("{\"key_\": \"" + ScoreKey + "\", \"subKeyList_\": [{\"subKey_\": \"press\", \"point_\": 10, \"maxPoint_\": 100}]}"))),
                Component("IwSdk.Component.Gimmick.Action.IW_GimmickAction_SaveDataUpdate", new JObject { ["SubKey"] = "press" }, new JObject { ["SaveData"] = "Score" }));
        }

        /// <summary>The ranking board (above the score button): the ranking of the score's key, shown by number when pressed.</summary>
        static JObject RankingBoard()
        {
            return Pressable("Ranking", 1.75f, 2.2f, 4.5f,
                new JArray(Component("IwSdk.Component.SaveData.IW_SaveRanking", new JObject { ["rankingKey_"] = ScoreKey, ["menuTitle_"] = "Score ranking" })),
                Component("IwSdk.Component.Gimmick.Action.IW_GimmickAction_SaveDataRanking", new JObject { ["RankType"] = 2 }, new JObject { ["saveDataRanking_"] = "Ranking" }));   // Number
        }

        /// <summary>
        /// The point and dominant presses beside the score and the ranking board above them: "Points" shows the user's points
        /// of the score in the point window (RankType Point, one display row "Score"); "Dominant" ranks the room by the score
        /// (RankType Dominant), and the board ("Ranking Board", no collider) shows the list the room is then sent.
        /// </summary>
        static JObject RankingPresses()
        {
            var points = Pressable("Points", 2.5f, 1.2f, 4.5f,
                new JArray(Component("IwSdk.Component.SaveData.IW_SaveRanking",
                    JObject.Parse("{\"rankingKey_\": \"points\", \"menuTitle_\": \"Your points\", \"displayData_\": [{\"caption_\": \"Score\", \"targetSubKey_\": [\"press\"]}]}"),
                    JObject.Parse("{\"saveData_\": [\"Score\"], \"displayData_\": [{\"targetData_\": \"Score\"}]}"))),
                Component("IwSdk.Component.Gimmick.Action.IW_GimmickAction_SaveDataRanking", new JObject { ["RankType"] = 0 }, new JObject { ["saveDataRanking_"] = "Ranking Presses/Points" }));   // Point
            var dominant = Pressable("Dominant", 2.5f, 2.2f, 4.5f,
                new JArray(Component("IwSdk.Component.SaveData.IW_SaveRanking", new JObject { ["rankingKey_"] = DominantKey, ["menuTitle_"] = "Dominant ranking" },
                    JObject.Parse("{\"saveData_\": [\"Score\"]}"))),
                Component("IwSdk.Component.Gimmick.Action.IW_GimmickAction_SaveDataRanking", new JObject { ["RankType"] = 1 }, new JObject { ["saveDataRanking_"] = "Ranking Presses/Dominant" }));   // Dominant
            var board = Node("Ranking Board", new JArray(Placed(2.5f, 3.2f, 4.5f),
                Component("IwSdk.Component.SaveData.IW_RankingBoard", null, new JObject { ["targetRanking_"] = "Ranking Presses/Dominant", ["transformReference_"] = "Ranking Presses/Ranking Board" })));
            return Node("Ranking Presses", new JArray(), points, dominant, board);
        }
    }
}
