// Stand-in for the game's web API, world area: the binaries of worlds and avatars (binary/download, binary/crypt_key,
// binary/info/avatar), the emotes a user owns (emote/list), default avatars (default_avatar/*) and the contents of a
// room's gimmicks (gimmick_content/list, permission). Worlds and avatars are art: each binary is a blank
// placeholder, a bundle in the engine stand-in's plain format (see stubs/UnityEngine/Assets/AssetBundle.cs) holding
// the components the client reads and no mesh, served encrypted as the client's encrypted bundle ("IWBD", body
// length big-endian, the 16-byte IV, the AES-CBC body) with a key fixed for each binary.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json.Linq;

namespace GameServer
{
    public sealed partial class HttpApi
    {
        const int CategoryWorld = 1, CategoryAvatar = 2;

        /// <summary>The world every room shows (but the night hall, HttpApi.World.Change.cs): its binary code and version.</summary>
        public const string WorldBinaryCode = "wld_00000000-0000-4000-8000-000000000001";
        const int WorldBinaryVersion = 4, AvatarBinaryVersion = 1;
        /// <summary>The gimmick name of the world's share monitor.</summary>
        const string ShareMonitor = "ShareMonitor";
        /// <summary>The name of the world's no-speaking area.</summary>
        const string QuietArea = "Quiet area";

        // per account uuid: its saved default-avatar slots
        readonly Dictionary<string, JArray> defaultAvatarSlots = new Dictionary<string, JArray>();

        partial void AddWorldAnswers()
        {
            files["binary/download"] = (rest, f) => Binary(Get(f, "binary_id"), Int(Get(f, "category")));
            files["binary/crypt_key"] = (rest, f) => Known(Get(f, "binary_id"), Int(Get(f, "category"))) ? KeyOf(Get(f, "binary_id")) : null;
            json["binary/info/avatar"] = AvatarInfo;
            json["emote/list"] = f => WithAccount(f, a => new JObject
            {
                // an account owns the emotes given to it: every account is given the same ones (HttpApi.Room.cs)
                ["userEmoteList"] = new JArray(GivenEmotes.Keys.Select(id => new JObject { ["emoteId"] = id, ["isUsable"] = true })),
                ["shortcut"] = new JObject { ["shortcut1Id"] = 0, ["shortcut2Id"] = 0, ["shortcut3Id"] = 0 },
            });
            json["default_avatar/list"] = f => WithAccount(f, a => new JObject
            {
                ["slotList"] = new JArray(SlotsOf(a).Select(s => new JObject { ["slotNo"] = s["slotNo"], ["slotName"] = "slot " + s["slotNo"] })),
                ["topsList"] = new JArray(), ["bottomsList"] = new JArray(), ["socksList"] = new JArray(), ["shoesList"] = new JArray(),
                ["accessoryHeadList"] = new JArray(), ["accessoryFaceList"] = new JArray(), ["accessoryChestList"] = new JArray(),
                ["accessoryBackList"] = new JArray(), ["accessoryArmList"] = new JArray(), ["accessoryEarList"] = new JArray(),
            });
            json["default_avatar/load"] = f => WithAccount(f, a => new JObject { ["slotList"] = SlotsOf(a) });
            json["default_avatar/save"] = f => WithAccount(f, a =>
            {
                var slots = (JArray)JObject.Parse(Get(f, "slot_list"))["slotList"] ?? new JArray();
                lock (defaultAvatarSlots) defaultAvatarSlots[a.Uuid] = slots;
                return new JObject();
            });
            json["default_avatar/detail"] = f =>
            {
                // the first saved slot of the character asked for
                var a = accounts.ByUuid(Get(f, "character_uuid"));
                var list = new JArray();
                var slot = a == null ? null : SlotsOf(a).FirstOrDefault();
                if (slot != null) list.Add(new JObject { ["characterUuid"] = a.Uuid, ["defaultAvatar"] = slot["defaultAvatar"] });
                return new JObject { ["list"] = list };
            };
            json["gimmick_content/list"] = f => new JObject
            {
                // no content is registered for a gimmick here but the content board's document (HttpApi.World.Share.cs)
                ["gimmickPdf"] = new JArray(ContentBoardPdf()), ["gimmickMovieOnDemand"] = new JArray(), ["gimmickMovieLive"] = new JArray(),
                ["gimmickWebview"] = new JArray(), ["gimmickBrowser"] = new JArray(), ["gimmickImage"] = new JArray(),
                ["gimmickPikeViewer"] = new JArray(), ["gimmickVoiceChatArea"] = new JArray(),
                // but the world's share monitor, set up as a share camera anyone may use, shown within 10 m
                ["gimmickShareCamera"] = new JArray(new JObject
                {
                    ["gimmickName"] = ShareMonitor, ["gimmickShareCameraContentList"] = new JArray(new JObject
                    {
                        ["contentNumber"] = 1, ["path"] = "", ["thumbnailPath"] = "", ["thumbnailFileName"] = "",
                        ["playShareCameraRange"] = 10, ["isAvailableToAllUsers"] = true, ["shareCameraBitrate"] = EventCameraBitrate,
                    }),
                }),
            };
            // A gimmick of a room may be worked by the users joined to that room on the realtime port.
            json["gimmick_content/permission"] = f => WithAccount(f, a => new JObject
            {
                ["isPermission"] = usersIn((ulong)Int(Get(f, "room_id"))).Contains((ulong)a.CharacterId),
            });
        }

        static int Int(string s) { return int.TryParse(s, out var v) ? v : 0; }

        JArray SlotsOf(Account a)
        {
            lock (defaultAvatarSlots) return defaultAvatarSlots.TryGetValue(a.Uuid, out var s) ? s : new JArray();
        }

        /// <summary>The account whose own avatar a binary code names ("original-" and its character id), else null.</summary>
        Account AvatarOwner(string code)
        {
            return code.StartsWith("original-") && ulong.TryParse(code.Substring(9), out var id) ? accounts.ByCharacterId(id) : null;
        }

        bool Known(string code, int category)
        {
            return category == CategoryWorld ? code == WorldBinaryCode || code == NightWorldBinaryCode : category == CategoryAvatar && AvatarOwner(code) != null;
        }

        JObject AvatarInfo(Dictionary<string, string> f)
        {
            string code = Get(f, "binary_code");
            var a = AvatarOwner(code);
            if (a == null) return null;
            return new JObject
            {
                ["binaryInfo"] = new JObject
                {
                    ["binaryId"] = a.CharacterId, ["characterId"] = a.CharacterId.ToString(), ["binaryCode"] = code,
                    ["binaryVersion"] = AvatarBinaryVersion, ["binaryName"] = a.Name, ["binaryProfile"] = a.Profile,
                    ["binaryPath"] = "binary/download", ["publicStarted"] = "", ["publicEnded"] = "", ["created"] = "", ["modified"] = "",
                },
            };
        }

        /// <summary>A binary's key, fixed for the binary (its code's SHA-256), so files a client cached in an earlier run
        /// still decrypt with the key it asks for now.</summary>
        static byte[] KeyOf(string code)
        {
            using (var sha = SHA256.Create()) return sha.ComputeHash(Encoding.UTF8.GetBytes(code));
        }

        /// <summary>The encrypted bundle of a known world or avatar binary; null (not found) for any other.</summary>
        byte[] Binary(string code, int category)
        {
            if (!Known(code, category)) return null;
            var bundle = category == CategoryWorld ? code == NightWorldBinaryCode ? NightWorldBundle(code) : WorldBundle(code) : AvatarBundle(code);
            byte[] plain = Encoding.UTF8.GetBytes(bundle.ToString(Newtonsoft.Json.Formatting.None));
            using (var aes = Aes.Create())
            {
                aes.Mode = CipherMode.CBC;
                aes.Padding = PaddingMode.PKCS7;
                aes.Key = KeyOf(code);
                aes.GenerateIV();
                byte[] body;
                using (var e = aes.CreateEncryptor()) body = e.TransformFinalBlock(plain, 0, plain.Length);
                var result = new List<byte>(Encoding.ASCII.GetBytes("IWBD"));
                result.AddRange(new[] { (byte)(body.Length >> 24), (byte)(body.Length >> 16), (byte)(body.Length >> 8), (byte)body.Length });
                result.AddRange(aes.IV);
                result.AddRange(body);
                return result.ToArray();
            }
        }

        static JObject Component(string type, JObject fields = null, JObject refs = null)
        {
            var c = new JObject { ["m_Script"] = type };
            if (fields != null) foreach (var kv in fields) c[kv.Key] = kv.Value;
            if (refs != null) c["m_Refs"] = refs;
            return c;
        }

        static JObject Node(string name, JArray components, params JObject[] children)
        {
            var n = new JObject { ["name"] = name, ["components"] = components };
            if (children.Length > 0) n["children"] = new JArray(children.Cast<object>().ToArray());
            return n;
        }

        /// <summary>
        /// The avatar: its animator and avatar parameter (male motions), no mesh.
        /// </summary>
        static JObject AvatarBundle(string code)
        {
            var avatar = Node(code, new JArray(Component("UnityEngine.Animator"), Component("IwSdk.Component.Gimmick.Avatar.IW_AvatarParameter")));
            return new JObject
            {
                ["name"] = code,
                ["assets"] = new JObject { ["Assets/Avatar/" + code + ".prefab"] = AssetBundles.Prefab(avatar) },
            };
        }

        /// <summary>
        /// The world: a scene named by the code whose root holds the world and its parameter, a spawn point, a plain ground
        /// (a box collider whose top is at height 0) and two
        /// lifts, synchronised gimmicks (UUIDs 1 and 2) that rise (to 1 and 2) when the user enters lift A's collider (a trigger)
        /// or presses E (lift B's key-down trigger), a share-camera panel, a no-speaking area, a booth and a stage light with its
        /// timeline, an intercom, a score button and a ranking board, point and dominant ranking presses with a world ranking
        /// board, the PDF bank, content board and shop stand, the world gate, book stand and OBS panel (with its live timeline), a video monitor, and
        /// the poster, viewer stand, question post and product that open views (HttpApi.World.Views.cs); no art.
        /// </summary>
        JObject WorldBundle(string code)
        {
            JObject Lift(string name, int uuid, float height, JObject trigger)
            {
                return Node(name, new JArray(
                        Component("IwSdk.Component.Gimmick.IW_GimmickBase"),
                        Component("IwSdk.Component.Gimmick.IW_GimmickSynchronize", new JObject { ["uuid_"] = uuid }),
                        Component("UnityEngine.BoxCollider", new JObject { ["m_IsTrigger"] = true })),
                    Node("trigger", new JArray(trigger),
                        Node("lift", new JArray(Component("IwSdk.Component.Gimmick.Action.IW_GimmickAction_Pos",
                            new JObject { ["isWorldPos_"] = true, ["setPos_"] = new JObject { ["x"] = 0, ["y"] = height, ["z"] = 0 } })))));
            }

            var world = Node("World", new JArray(
                    Component("IwSdk.Component.Gimmick.World.IW_World", null, new JObject { ["spawnPoints_"] = new JArray("SpawnPoint") }),
                    Component("IwSdk.Component.Gimmick.Gadget.IW_WorldParameter")),
                Node("SpawnPoint", new JArray()),
                Node("Ground", new JArray(Component("UnityEngine.BoxCollider", JObject.Parse("{\"m_Center\": {\"x\": 0, \"y\": -0.5, \"z\": 0}, \"m_Size\": {\"x\": 200, \"y\": 1, \"z\": 200}}")))),
                Lift("Lift A", 1, 1, Component("IwSdk.Component.Gimmick.IW_GimmickTriggerCluster", new JObject { ["trigger_"] = 9 })),   // COLLISION_ENTER
                Lift("Lift B", 2, 2, Component("IwSdk.Component.Gimmick.Trigger.IW_GimmickTrigger_OnKeyDown", new JObject { ["trigger_"] = 7, ["key_"] = 101 })),   // KEY_DOWN, E
                // a no-speaking area 10 m ahead of the spawn point, which the room's staff switch on and off (HttpApi.Staff.cs)
                Node(QuietArea, new JArray(Component("IwSdk.Component.Area.IW_NotSpeakerArea"),
                    Component("UnityEngine.BoxCollider", JObject.Parse("{\"m_IsTrigger\": true, \"m_Center\": {\"x\": 0, \"y\": 1, \"z\": 10}, \"m_Size\": {\"x\": 4, \"y\": 2, \"z\": 4}}")))),
                // The share monitor: a wild-card panel (a local notify under its trigger) that the room's gimmick list makes a
                // share camera; the camera's frames show on its image.
                Node(ShareMonitor, new JArray(
                        Component("IwSdk.Component.Gimmick.Gadget.IW_Thumbnail", new JObject { ["gimmickName_"] = ShareMonitor, ["thumbnailFileName_"] = ShareMonitor + ".png" }),
                        Component("UnityEngine.UI.Image")),
                    Node("trigger", new JArray(Component("IwSdk.Component.Gimmick.IW_GimmickTriggerCluster", new JObject { ["trigger_"] = 2 })),   // INTERACT
                        Node("notify", new JArray(Component("IwSdk.Component.Gimmick.Action.IW_GimmickAction_LocalNotify", new JObject { ["NotifyType"] = 8 }))))),   // Advocacy_WildCard
                Booths(),
                StageLight(),
                IntercomBooth(),
                ScoreButton(),
                RankingBoard(),
                RankingPresses(),
                PdfBankNode(),
                ContentBoardNode(),
                ShopStandNode(),
                WorldGateNode(),
                BookStandNode(),
                ObsPanelNode(), LiveTimelineNode(),
                VideoMonitorNode(),
                PosterNode(), ViewerStandNode(), QuestionPostNode(), ProductNode());
            return new JObject
            {
                ["name"] = code,
                ["assets"] = new JObject { ["Assets/Worlds/StageLightTimeline.playable"] = StageLightTimeline(),
                    ["Assets/Worlds/PosterImage.png"] = PosterImage() },
                ["scenes"] = new JObject { ["Assets/Worlds/" + code + ".unity"] = world },
            };
        }
    }
}
