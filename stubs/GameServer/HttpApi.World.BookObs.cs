// Stand-in for the game's web API, world area: the served world's book stand and OBS panel (the world is in
// HttpApi.World.cs). The book stand is a wild-card panel set up as a 3D one (a local notify, Advocacy_WildCard_ThreeD)
// naming its book's sample (a PDF of two pages this stand-in serves, as it serves the content board's document) and the
// shop's page of the book, with the PDF display the sample is shown through: pressed, it offers the choice of closing,
// buying in the shop (the page opens in the browser; the shop takes no payment) or reading the sample (full screen). The
// OBS panel is a stream monitor with the operation UI the client builds on it when the world loads: its stream
// addresses and camera set-ups as buttons. No art.
using Newtonsoft.Json.Linq;

namespace GameServer
{
    public sealed partial class HttpApi
    {
        /// <summary>The gimmick names of the book stand and the OBS panel.</summary>
        const string BookStand = "BookStand", ObsPanel = "OBS Panel";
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

        /// <summary>The OBS panel, right of the book stand: a stream monitor with two stream addresses and one camera set-up,
        /// and the floor UI that asks the client for its operation UI (OBS) on that monitor. The addresses are the buttons'
        /// labels: no client code takes up a chosen one (the UI's send has no handler), so nothing serves them.</summary>
        JObject ObsPanelNode()
        {
            return Node(ObsPanel, new JArray(
                Placed(4, 1.5f, -4.5f),
                Component("IwSdk.Component.Gimmick.Gadget.IW_StreamingOBS", new JObject
                {
                    ["obsDefaultURLs_"] = new JArray(WebViewServerUrl + "live/stage-1", WebViewServerUrl + "live/stage-2"),
                    ["obsCameraActiveData_"] = new JArray(new JObject { ["activeObjects_"] = new JArray() }),
                }),
                Component("IwSdk.Component.Gimmick.Gadget.IW_LiveFloorUI", new JObject { ["uiGimmickType_"] = 1 }, new JObject { ["obsGimmick_"] = ObsPanel })));   // OBS
        }
    }
}
