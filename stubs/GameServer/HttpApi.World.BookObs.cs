// Stand-in for the game's web API, world area: the served world's book stand and OBS panel (the world is in
// HttpApi.World.cs). The book stand is a wild-card panel set up as a 3D one (a local notify, Advocacy_WildCard_ThreeD)
// naming its book's sample (a PDF of two pages this stand-in serves, as it serves the content board's document) and the
// shop's page of the book, with the PDF display the sample is shown through: pressed, it offers the choice of closing,
// buying in the shop (the page opens in the browser; the shop takes no payment) or reading the sample (full screen). The
// OBS panel is a stream monitor with the operation UI the client builds on it when the world loads: its stream
// addresses and camera set-ups as buttons, a typed address, the bust-up (selfie) camera and its live timeline (on the
// stage light's light). No art.
using Newtonsoft.Json.Linq;

namespace GameServer
{
    public sealed partial class HttpApi
    {
        /// <summary>The gimmick names of the book stand, the OBS panel and its live timeline.</summary>
        const string BookStand = "BookStand", ObsPanel = "OBS Panel", LiveTimeline = "Live Timeline";
        /// <summary>Where the book's sample is kept, as the board's document is (HttpApi.World.Share.cs).</summary>
        const string BookSamplePdfFile = "world/BookStand/1/BookStand-sample.pdf";

        /// <summary>
        /// The book stand, behind the spawn on the right: a wild-card panel (a panel with no thumbnail file name is hidden
        /// outside edit mode) whose press trigger's local notify is a 3D one, with its sample's address (a download of its
        /// sample, named as the room's gimmick list names a PDF) and its book's page in the shop (the shop stand's product).
        /// </summary>
        JObject BookStandNode()
        {
            return Node(BookStand, new JArray(
                    Component("IwSdk.Component.Gimmick.Gadget.IW_Thumbnail", new JObject { ["gimmickName_"] = BookStand, ["thumbnailFileName_"] = BookStand + ".png" }),
                    Component("UnityEngine.UI.Image"),
                    Box(1.75f, 1.5f, -4.5f),
                    Component("IwSdk.Component.Gimmick.Gadget.IW_PDFDisplay", new JObject { ["gimmickName_"] = BookStand })),
                Node("trigger", new JArray(Component("IwSdk.Component.Gimmick.IW_GimmickTriggerCluster", new JObject { ["trigger_"] = 2 })),   // INTERACT
                    Node("notify", new JArray(Component("IwSdk.Component.Gimmick.Action.IW_GimmickAction_LocalNotify", new JObject
                    {
                        ["NotifyType"] = 13,   // Advocacy_WildCard_ThreeD
                        ["parameters_"] = new JArray(
                            new JObject { ["Name"] = "PikeViewer", ["StringParams"] = new JArray(WebViewServerUrl + "gimmick_content/download/pdf/" + BookSamplePdfFile + ContentBoardPdfVersion) },
                            new JObject { ["Name"] = "BrowserURL", ["StringParams"] = new JArray(ShopPageUrl(ShopProductId)) }),
                    })))));
        }

        /// <summary>The OBS panel, right of the book stand: a stream monitor (synchronised as gimmick UUID 8) with two stream
        /// addresses (the stand-in's video player fetches nothing, so nothing serves them), two camera set-ups (a plain object
        /// each) and its selfie camera (the action under a trigger of type None, which only the operation UI's bust-up button
        /// runs); the live floor whose monitor it is, on the live timeline; and the floor UI that asks the client for its
        /// operation UI (OBS) on that monitor.</summary>
        JObject ObsPanelNode()
        {
            return Node(ObsPanel, new JArray(
                    Placed(4, 1.5f, -4.5f),
                    Component("IwSdk.Component.Gimmick.Gadget.IW_StreamingOBS", new JObject
                    {
                        ["obsDefaultURLs_"] = new JArray(WebViewServerUrl + "live/stage-1", WebViewServerUrl + "live/stage-2"),
                    }, JObject.Parse(@"{""obsCameraActiveData_"": [{""activeObjects_"": [""OBS Panel/Camera 1""]}, {""activeObjects_"": [""OBS Panel/Camera 2""]}],
                        ""obsSelfieCamera_"": ""OBS Panel/selfie/action""}")),
                    Component("IwSdk.Component.Gimmick.IW_GimmickSynchronize", new JObject { ["uuid_"] = 8 }),
                    Component("IwSdk.Component.Gimmick.Gadget.IW_LiveFloor", null, new JObject { ["liveMonitorMovie_"] = ObsPanel, ["liveLiveTimeline_"] = LiveTimeline }),
                    Component("IwSdk.Component.Gimmick.Gadget.IW_LiveFloorUI", new JObject { ["uiGimmickType_"] = 1 }, new JObject { ["obsGimmick_"] = ObsPanel })),   // OBS
                Node("Camera 1", new JArray()),
                Node("Camera 2", new JArray()),
                Node("Selfie Camera", new JArray(Component("UnityEngine.Camera"))),
                Node("selfie", new JArray(Component("IwSdk.Component.Gimmick.IW_GimmickTriggerCluster", new JObject { ["trigger_"] = 0 })),   // None
                    Node("action", new JArray(Component("IwSdk.Component.Gimmick.Action.IW_GimmickAction_SetSelfieCamera", null,
                        new JObject { ["actSelfieCamera_"] = ObsPanel + "/Selfie Camera", ["SelfieStreamingOBS"] = ObsPanel })))));
        }

        /// <summary>The OBS panel's live timeline (synchronised as gimmick UUID 9): the stage light's timeline on the stage light's
        /// own light, played, stopped and set only by the panel's operation UI (its action is under a trigger of type None).</summary>
        static JObject LiveTimelineNode()
        {
            return Node(LiveTimeline, new JArray(
                    Component("IwSdk.Component.Gimmick.Gadget.IW_Timeline"),
                    Component("IwSdk.Component.Gimmick.IW_GimmickSynchronize", new JObject { ["uuid_"] = 9 }),
                    StageLightDirector()),
                Node("trigger", new JArray(Component("IwSdk.Component.Gimmick.IW_GimmickTriggerCluster", new JObject { ["trigger_"] = 0 })),   // None
                    Node("timeline", new JArray(Component("IwSdk.Component.Gimmick.Action.IW_GimmickAction_Timeline")))));
        }
    }
}
