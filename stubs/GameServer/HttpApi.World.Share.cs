// Stand-in for the game's web API, the served world's content board and shop stand (see HttpApi.World.cs): the board is
// a wild-card panel that the room's gimmick list makes a PDF board showing the document registered for it (a PDF of two
// pages of different sizes, served from gimmick_content/download/pdf/ as uploads are); the stand is a pay gimmick whose
// press opens the shop's page of its product on this stand-in (HttpApi.WebView.cs). No art.
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Newtonsoft.Json.Linq;

namespace GameServer
{
    public sealed partial class HttpApi
    {
        /// <summary>The gimmick names of the world's content board and shop stand.</summary>
        const string ContentBoard = "ContentBoard", ShopStand = "ShopStand";
        /// <summary>Where the board's document is kept (under pdf/ as an uploaded PDF): its file, named by the list with
        /// its version ("?v=" and the time it was set, from which the client names its cached copy).</summary>
        const string ContentBoardPdfFile = "world/ContentBoard/1/ContentBoard-1.pdf", ContentBoardPdfVersion = "?v=1";
        /// <summary>The product the shop stand sells: its id, text and price.</summary>
        const string ShopProductId = "stand-in-product-1", ShopProductText = "A plain product of the shop stand";
        const int ShopProductPrice = 500;

        /// <summary>The board's document and the book stand's sample are kept as uploads are (gimmick_content/download/pdf/...).</summary>
        partial void AddWorldShareAnswers()
        {
            lock (roomGate) uploads["pdf/" + ContentBoardPdfFile] = Pdf(new[] { 400, 300 }, new[] { 300, 400 });
            lock (roomGate) uploads["pdf/" + BookSamplePdfFile] = Pdf(new[] { 300, 600 }, new[] { 600, 300 });
        }

        /// <summary>The room's gimmick list entry that makes the content board a PDF board: its one document, page
        /// synchronisation on (a host's share turns the board's page).</summary>
        static JObject ContentBoardPdf()
        {
            return new JObject
            {
                ["gimmickName"] = ContentBoard, ["gimmickPdfContentList"] = new JArray(new JObject
                {
                    ["contentNumber"] = 1, ["path"] = ContentBoardPdfFile + ContentBoardPdfVersion, ["fileName"] = "ContentBoard-1.pdf", ["thumbnailNumber"] = 1,
                    ["thumbnailPath"] = "", ["thumbnailFileName"] = "", ["isPdfDownload"] = false, ["isPdfSync"] = true,
                    ["isPdfSyncAvailableToAllUsers"] = false,
                }),
            };
        }

        /// <summary>A box collider centred at (x, y, z), a panel's (1 by 1, 0.1 deep) unless another size is given.</summary>
        static JObject Box(float x, float y, float z, float width = 1, float height = 1, float depth = 0.1f)
        {
            return Component("UnityEngine.BoxCollider", JObject.FromObject(new { m_Center = new { x, y, z }, m_Size = new { x = width, y = height, z = depth } }));
        }

        /// <summary>
        /// The content board, in front of the spawn on the left: a wild-card panel (a local notify under its press
        /// trigger; a panel with no thumbnail file name is hidden outside edit mode) with the PDF display its pages are
        /// drawn on (its image) and its synchronised block (UUID 311). Its press also shows the document's first page on
        /// the board: that action gives the block the PDF display part that a share's page goes out in.
        /// </summary>
        static JObject ContentBoardNode()
        {
            return Node(ContentBoard, new JArray(
                    Component("IwSdk.Component.Gimmick.Gadget.IW_Thumbnail", new JObject { ["gimmickName_"] = ContentBoard, ["thumbnailFileName_"] = ContentBoard + ".png" }),
                    Component("UnityEngine.UI.Image"),
                    Box(-5, 1.5f, 6),
                    Component("IwSdk.Component.Gimmick.IW_GimmickSynchronize", new JObject { ["uuid_"] = 311 }),
                    Component("IwSdk.Component.Gimmick.Gadget.IW_PDFDisplay", new JObject { ["gimmickName_"] = ContentBoard },
                        JObject.Parse("{\"displayTargetList_\": [{\"displaySprite_\": \"" + ContentBoard + "\"}]}"))),
                Node("trigger", new JArray(Component("IwSdk.Component.Gimmick.IW_GimmickTriggerCluster", new JObject { ["trigger_"] = 2 })),   // INTERACT
                    Node("notify", new JArray(Component("IwSdk.Component.Gimmick.Action.IW_GimmickAction_LocalNotify", new JObject { ["NotifyType"] = 8 }))),   // Advocacy_WildCard
                    Node("show", new JArray(Component("IwSdk.Component.Gimmick.Action.IW_GimmickAction_PDFDisplay", new JObject { ["ListId"] = 0, ["Page"] = 0 })))));
        }

        /// <summary>The world's static object holding its PDF bank, the list of documents its PDF displays show (empty
        /// until the room's gimmick list adds the board's).</summary>
        static JObject PdfBankNode()
        {
            return Node("IW_WORLD_STATIC_OBJECT", new JArray(Component("IwSdk.Component.Gimmick.World.IW_PDFBank")));
        }

        /// <summary>The shop stand, right of the board: a pay gimmick whose press opens the shop's page (URL_EC) of its product.</summary>
        JObject ShopStandNode()
        {
            return Node(ShopStand, new JArray(Component("IwSdk.Component.Gimmick.IW_GimmickBase"), Box(-3.5f, 1.5f, 6)),
                Node("trigger", new JArray(Component("IwSdk.Component.Gimmick.IW_GimmickTriggerCluster", new JObject { ["trigger_"] = 2 })),   // INTERACT
                    Node("pay", new JArray(Component("IwSdk.Component.Gimmick.Action.IW_GimmickAction_Payment", new JObject
                    {
                        ["PayType"] = 1, ["URL"] = ShopPageUrl(ShopProductId), ["GimmickName"] = ShopStand,   // URL_EC
                        ["ProductID"] = ShopProductId, ["FlavorText"] = ShopProductText, ["Price"] = ShopProductPrice,
                    })))));
        }

        /// <summary>A PDF of pages of the given sizes (points), with its cross-reference table.</summary>
        static byte[] Pdf(params int[][] pages)
        {
            var objects = new List<string>
            {
                "<< /Type /Catalog /Pages 2 0 R >>",
                "<< /Type /Pages /Kids [" + string.Join(" ", pages.Select((p, i) => (i + 3) + " 0 R")) + "] /Count " + pages.Length + " >>",
            };
            objects.AddRange(pages.Select(p => "<< /Type /Page /Parent 2 0 R /MediaBox [0 0 " + p[0] + " " + p[1] + "] >>"));
            var pdf = new StringBuilder("%PDF-1.4\n");
            var offsets = new List<int>();
            for (int i = 0; i < objects.Count; i++)
            {
                offsets.Add(pdf.Length);
                pdf.Append(i + 1).Append(" 0 obj\n").Append(objects[i]).Append("\nendobj\n");
            }
            int xref = pdf.Length;
            pdf.Append("xref\n0 ").Append(objects.Count + 1).Append("\n0000000000 65535 f \n");
            foreach (var o in offsets) pdf.Append(o.ToString("D10")).Append(" 00000 n \n");
            pdf.Append("trailer\n<< /Size ").Append(objects.Count + 1).Append(" /Root 1 0 R >>\nstartxref\n").Append(xref).Append("\n%%EOF\n");
            return Encoding.ASCII.GetBytes(pdf.ToString());
        }
    }
}
