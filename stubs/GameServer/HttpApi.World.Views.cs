// Stand-in for the game's web API, world area: the served world's gimmicks that open a view (the world is in
// HttpApi.World.cs), and the question box the question post sends to (question_box/send_dkoshien). A poster whose
// press shows its image full screen; a viewer stand whose press opens the content board's document (HttpApi.World.Share.cs)
// in the PDF viewer; a question post whose press opens the question form, the question sent being kept per room and
// logged; and a product on its stand whose press shows it in the 3D view. They stand in a row 3 m in front of the spawn,
// right of the lifts' line (x 6 to 9), clear of the rays to the stage light. No art: the poster's image is a blank texture.
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace GameServer
{
    public sealed partial class HttpApi
    {
        /// <summary>The gimmick names of the poster, the viewer stand, the question post and the product.</summary>
        const string Poster = "Poster", ViewerStand = "ViewerStand", QuestionPost = "QuestionPost", Product = "Product";
        /// <summary>The fields the question form sends, by the names it sends them under.</summary>
        static readonly string[] QuestionFields = { "name", "mail", "company", "department", "position", "body" };

        /// <summary>Per room id: the questions posted there, each the post's name, the asker's account and its fields.</summary>
        readonly Dictionary<string, List<JObject>> questions = new Dictionary<string, List<JObject>>();

        partial void AddWorldViewsAnswers()
        {
            // A question is kept when it names the room its asker is in; the answer carries nothing the client reads.
            json["question_box/send_dkoshien"] = f => WithAccount(f, a =>
            {
                string room = Get(f, "room_id");
                if (!usersIn((ulong)Int(room)).Contains((ulong)a.CharacterId)) return null;
                var question = new JObject { ["post_name"] = Get(f, "post_name"), ["event_id"] = Get(f, "event_id"), ["character_uuid"] = a.Uuid };
                foreach (var field in QuestionFields.Where(f.ContainsKey)) question[field] = f[field];
                lock (questions)
                {
                    if (!questions.TryGetValue(room, out var list)) questions[room] = list = new List<JObject>();
                    list.Add(question);
                }
                log("question to " + question["post_name"] + " in room " + room + " from " + a.Name + ": " + Get(f, "body"));
                return new JObject();
            });
        }

        /// <summary>The poster's image: a blank 1280x720 texture.</summary>
        static JObject PosterImage()
        {
            return AssetBundles.Asset(JObject.Parse("{\"m_Script\": \"UnityEngine.Texture2D\", \"width\": 1280, \"height\": 720}"));
        }

        /// <summary>The poster, a press shows its image full screen.</summary>
        static JObject PosterNode()
        {
            return Pressable(Poster, 6, 1.2f, 3, new JArray(),
                Component("IwSdk.Component.Gimmick.Action.IW_GimmickAction_ImageFullScreenView", null, new JObject { ["DisplayTexture"] = "@PosterImage" }));
        }

        /// <summary>The viewer stand: a press shows the content board's first document, from its first page, in the world's PDF
        /// viewer, for this user only (a local gimmick).</summary>
        static JObject ViewerStandNode()
        {
            var stand = Pressable(ViewerStand, 7, 1.2f, 3, new JArray(),
                Component("IwSdk.Component.Gimmick.Action.IW_GimmickAction_PDFDisplay",
                    new JObject { ["ListId"] = 0, ["Page"] = 0, ["Operation"] = 3, ["useViewer_"] = true },   // Display
                    new JObject { ["receiver_"] = new JArray(ContentBoard) }));
            stand["components"][0]["castType_"] = 0;   // Local
            return stand;
        }

        /// <summary>The question post: a press opens the question form, whose questions go to the post of this name.</summary>
        static JObject QuestionPostNode()
        {
            return Pressable(QuestionPost, 8, 1.2f, 3, new JArray(),
                Component("IwSdk.Component.Gimmick.Action.IW_GimmickAction_LocalNotify", new JObject
                {
                    ["NotifyType"] = 6,   // InquiryPost
                    ["parameters_"] = new JArray(new JObject { ["Name"] = "InquiryPostName", ["StringParams"] = new JArray(QuestionPost) }),
                }));
        }

        /// <summary>The product (0.3 wide, 0.5 high and deep) on its stand: a press shows it in the 3D view, with the stand.</summary>
        static JObject ProductNode()
        {
            return Node(Product, new JArray(Placed(9, 1.2f, 3), Component("IwSdk.Component.Gimmick.IW_GimmickBase"), Box(0, 0, 0, 0.3f, 0.5f, 0.5f)),
                Node("Stand", new JArray(Placed(0, -0.45f, 0))),
                Node("trigger", new JArray(Component("IwSdk.Component.Gimmick.IW_GimmickTriggerCluster", new JObject { ["trigger_"] = 2 })),   // INTERACT
                    Node("action", new JArray(Component("IwSdk.Component.Gimmick.Action.IW_GimmickAction_LocalNotify",
                        new JObject { ["NotifyType"] = 2 }, new JObject { ["view3DObjects_"] = new JArray(Product + "/Stand") })))));   // View3D
        }
    }
}
