// Stand-in for the game's web API, world area: the served world's booth and its timeline gimmick (see WorldBundle in
// HttpApi.World.cs). A booth a user can be moved to from the HUD (its teleport mark and landing spot), and a stage
// light whose timeline (a light track with one clip) a user's press plays, synchronised as gimmick UUID 7; no art.
using Newtonsoft.Json.Linq;

namespace GameServer
{
    public sealed partial class HttpApi
    {
        /// <summary>The world's booth: the teleport mark with one booth, "Booth 1", whose landing spot is 20 m ahead of the spawn.</summary>
        static JObject Booths()
        {
            return Node("Booths", new JArray(Component("IwSdk.Component.Mark.IW_BoothTeleport",
                    JObject.Parse("{\"targetList_\": [{\"boothName_\": \"Booth 1\"}]}"),
                    JObject.Parse("{\"targetList_\": [{\"transform_\": \"Booths/Booth 1\"}]}"))),
                Node("Booth 1", new JArray(Placed(5, 0, 20))));
        }

        /// <summary>
        /// The stage light, a gimmick in front of the spawn (x 4.5, z 6): pressed (its INTERACT trigger) it plays its director's
        /// timeline, StageLightTimeline, whose light track is bound to its own light (white, intensity 1).
        /// </summary>
        static JObject StageLight()
        {
            return Node("Stage Light", new JArray(
                    Placed(4.5f, 1, 6),
                    Component("IwSdk.Component.Gimmick.IW_GimmickBase"),
                    Component("IwSdk.Component.Gimmick.IW_GimmickSynchronize", new JObject { ["uuid_"] = 7 }),
                    Component("UnityEngine.BoxCollider"),
                    Component("UnityEngine.Light"),
                    StageLightDirector()),
                Node("trigger", new JArray(Component("IwSdk.Component.Gimmick.IW_GimmickTriggerCluster", new JObject { ["trigger_"] = 2 })),   // INTERACT
                    Node("timeline", new JArray(Component("IwSdk.Component.Gimmick.Action.IW_GimmickAction_Timeline")))));   // PLAY
        }

        /// <summary>A director of the stage light's timeline, its light track bound to the stage light's light.</summary>
        static JObject StageLightDirector()
        {
            return Component("UnityEngine.Playables.PlayableDirector", JObject.Parse("{\"m_SceneBindings\": [{\"key\": \"Light\"}]}"),
                JObject.Parse("{\"m_PlayableAsset\": \"@StageLightTimeline\", \"m_SceneBindings\": [{\"value\": \"Stage Light\"}]}"));
        }

        /// <summary>The stage light's timeline, 3 s: its light turns red at intensity 3 for the first 2 s, then back.</summary>
        static JObject StageLightTimeline()
        {
            return AssetBundles.Asset(JObject.Parse(@"{""m_Script"": ""UnityEngine.Timeline.TimelineAsset"", ""durationMode"": 1, ""fixedDuration"": 3,
                ""tracks"": [{""m_Script"": ""LightControlTrack"", ""name"": ""Light"", ""clips"": [{""start"": 0, ""duration"": 2,
                ""asset"": {""m_Script"": ""LightControlClip"", ""template"": {""color"": {""r"": 1, ""g"": 0, ""b"": 0, ""a"": 1}, ""intensity"": 3}}}]}]}"));
        }

        static JObject Placed(float x, float y, float z)
        {
            return Component("UnityEngine.Transform", new JObject { ["m_localPosition"] = new JObject { ["x"] = x, ["y"] = y, ["z"] = z } });
        }
    }
}
