using System.Net;
using Delta.Ui.Common;
using Delta.Ui.GameMenu.ShareContent;
using Delta.Webview;
using IwSdk.Common.Constant;
using IwSdk.Component.Gimmick.Action;
using UnityEngine;
using UnityEngine.StandIn;
using UnityEngine.UI;
using Xunit;

namespace Delta.Tests.P004
{
    /// <summary>The served world's content board and shop stand, pressed by user A (WorldTests' users, with its helpers).</summary>
    public partial class WorldTests
    {
        static void Press(Component popup, string button)
        {
            var t = popup.transform.Find(button);
            Assert.True(t.gameObject.activeInHierarchy, button + " is not shown");
            t.GetComponent<UiColliderBase>().ButtonAction_play();
        }

        static Vector2Int Shown(Image image) => image.sprite == null ? Vector2Int.zero : new Vector2Int(image.sprite.texture.width, image.sprite.texture.height);

        /// <summary>
        /// The faults: the world had no content board; the PDF cache's key was no AES key, so a downloaded document was
        /// never kept and the share popup never opened. A, staff of the event's room (its link's staff token), enters it and
        /// presses the board: its document (pages of 400x300 and 300x400) opens in the share popup; A shares it and turns to
        /// page 2, which the board shows.
        /// </summary>
        [Fact]
        public void ContentBoard_PressedOpensItsDocumentInTheSharePopup_AndASharedPageTurnsTheBoard()
        {
            var a = JoinBoth(connect: false).Item1;
            Post("login_web_token", "device_password", "user-a", "web_token", "staff-0001-5e2b");
            a["defaultRoom"] = Post("room/allow", "character_uuid", (string)a["characterUuid"], "room_uuid", "6f1c2a4e-0b1d-5e7a-9c3f-2d8e4b6a1c01");
            LogInAgain();
            EnterWorld(a);
            var board = GameObject.Find("ContentBoard");
            var notify = board.GetComponentInChildren<IW_GimmickAction_LocalNotify>();
            Assert.True(EngineLoop.TickUntil(() => notify.NotifyType == IW_LocalNotifyType.Advocacy_WildCard_ModelURL
                && board.GetComponent<IwSdk.Component.Gimmick.IW_GimmickSynchronize>().EntityID != 0, 600), string.Join("\n", ServerLog));

            Click("ContentBoard");
            PdfContentViewer viewer = null;
            Assert.True(EngineLoop.TickUntil(() => (viewer = Object.FindObjectOfType<PdfContentViewer>()) != null, 600), string.Join("\n", ServerLog));
            var screen = viewer.transform.Find("screen_").GetComponent<Image>();
            Assert.Equal(new Vector2Int(1365, 1024), Shown(screen));   // page 1, 1024 high

            // the staff's popup offers the share: A starts it and confirms
            Press(viewer, "callbackerShareStart_");
            Press(PopupManager.Instance.GetPopup<Common2ButtonPopup>(), "Button1");
            Assert.True(EngineLoop.TickUntil(() => ServerSaw("share_pdf/play") && ShareContentManager.Instance.IsShareHostByMySelf(), 600), string.Join("\n", ServerLog));
            Press(viewer, "callbackerNext_");
            Assert.Equal(new Vector2Int(768, 1024), Shown(screen));
            var boardImage = board.GetComponent<Image>();
            Assert.True(EngineLoop.TickUntil(() => Shown(boardImage) == new Vector2Int(300, 400), 600), "the board shows " + Shown(boardImage));
        }

        /// <summary>The fault: the world had no pay gimmick. A presses the shop stand: the shop's page opens in the web view
        /// on the stand-in's address, and the page takes no payment.</summary>
        [Fact]
        public void ShopStand_PressedOpensTheShopsPageInTheWebView_OnTheStandInsAddress()
        {
            EnterWorld(JoinBoth(connect: false).Item1);
            WebviewControl.Instance.Initialized();   // as AppStarter's boot does
            Click("ShopStand");
            Vuplex.WebView.CanvasWebViewPrefab view = null;
            Assert.True(EngineLoop.TickUntil(() => (view = Object.FindObjectOfType<Vuplex.WebView.CanvasWebViewPrefab>()) != null, 100));
            string url = ((Vuplex.WebView.StandInWebView)view.WebView).Url;
            Assert.Equal("http://127.0.0.1:" + Server.HttpPort + "/shop/stand-in-product-1", url);
            using (var web = new WebClient()) Assert.Contains("Not paid", web.DownloadString(url));
        }
    }
}
