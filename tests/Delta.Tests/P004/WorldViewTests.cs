using System.Linq;
using Delta.Avatar;
using Delta.Core.Utility;
using Delta.Ui.Common;
using IwSdk.Common.Constant;
using IwSdk.Component.Gimmick.Action;
using UnityEngine;
using UnityEngine.StandIn;
using UnityEngine.UI;
using Xunit;

namespace Delta.Tests.P004
{
    /// <summary>The served world's gimmicks that open a view, pressed by user A (WorldTests' users, with its helpers).</summary>
    public partial class WorldTests
    {
        /// <summary>A enters the world and waits for the room's gimmick list to make the content board a PDF board.</summary>
        void EnterWorldWithItsBoard(Newtonsoft.Json.Linq.JObject a)
        {
            EnterWorld(a);
            var notify = GameObject.Find("ContentBoard").GetComponentInChildren<IW_GimmickAction_LocalNotify>();
            Assert.True(EngineLoop.TickUntil(() => notify.NotifyType == IW_LocalNotifyType.Advocacy_WildCard_ModelURL, 600), Seen);
        }

        /// <summary>A's own avatar loads and stands on the world's ground.</summary>
        void StandOwnAvatar(Newtonsoft.Json.Linq.JObject a)
        {
            var own = JsonUtility.FromJson<Delta.Network.Container.AvatarInfo>(a["originalAvatar"].ToString());
            UserInfoManager.Instance.UserInfo.SetOriginalAvatarInfo(own);
            _ = Delta.VtClient.IW_Bridge.Instance.RequestAvatarAsync(IWClient.Instance.PlayerEntityID, own.binaryCode, own.binaryVersion, Delta.VtClient.IW_Bridge.CONFIG.PLAYER);
            Assert.True(EngineLoop.TickUntil(() => Delta.Device.MoveManager.Instance.GetAvatarIsGround(), 600), Seen);
        }

        /// <summary>The fault: the world had no such gimmick and the popup no prefab. A presses the poster: its image
        /// (1280x720) shows full screen, fitted to the popup's background; OK closes it.</summary>
        [Fact]
        public void PosterPressed_ShowsItsImageFullScreen()
        {
            EnterWorld(JoinBoth(connect: false).Item1);
            Click("Poster");
            var popup = Opened<Popup_FullScreenTexture>();
            Assert.Equal(new Vector2Int(1280, 720), Shown(popup.Replace));
            Assert.Equal(100f / 1280, popup.Replace.transform.parent.localScale.x, 5);   // the background is 100 wide
            Press(popup, "OkButton");
            Assert.True(EngineLoop.TickUntil(() => popup == null, 100));
        }

        /// <summary>The fault: the PDF viewer had no prefab, so Instantiate(null) threw. A presses the viewer stand: the
        /// content board's document (pages of 400x300 and 300x400) opens in the viewer on page 1; its next page is page 2.</summary>
        [Fact]
        public void ViewerStandPressed_OpensTheBoardsDocumentInThePdfViewer_AndItsPageTurns()
        {
            EnterWorldWithItsBoard(JoinBoth(connect: false).Item1);
            Click("ViewerStand");
            var viewer = Opened<Paroxe.PdfRenderer.PDFViewer>();
            Assert.True(EngineLoop.TickUntil(() => viewer.Document != null, 100));
            Assert.Equal((0, new Vector2(400, 300)), (viewer.CurrentPageIndex, viewer.Document.GetPageSize(viewer.CurrentPageIndex)));
            viewer.GoToNextPage();
            Assert.Equal((1, new Vector2(300, 400)), (viewer.CurrentPageIndex, viewer.Document.GetPageSize(viewer.CurrentPageIndex)));
        }

        /// <summary>The faults: Pike's PDF popup had no prefab; the device named no reading parameter, so the avatar's
        /// parameters stopped on the one the popup sets. On Pike the viewer stand opens the document in the two-page popup,
        /// page 1 on its right, and the user's avatar reads; the left page turns to page 2. The fault: a clear destroyed only
        /// the normal viewer, so the popup stayed open with the avatar reading; it closes, and the avatar stops reading.</summary>
        [Fact]
        public void ViewerStandPressedOnPike_OpensThePdfPopup_ItsLeftPageTurnsIt_AndAClearClosesIt()
        {
            var project = AppConfig.projectId;
            AppConfig.projectId = AppConfig.ProjectId.Pike;
            try
            {
                var a = JoinBoth(connect: false).Item1;
                EnterWorldWithItsBoard(a);
                StandOwnAvatar(a);
                Click("ViewerStand");
                var popup = Opened<PopupCommonPDF>();
                Assert.True(EngineLoop.TickUntil(() => popup.RightPage.sprite != null, 300), Seen);
                Assert.True(EngineLoop.TickUntil(() => Delta.Device.MoveManager.Instance.Avatar.GetComponentInChildren<Animator>().GetBool("Reading"), 10));
                var first = Shown(popup.RightPage);
                Press(popup, "LeftPage");
                Assert.True(EngineLoop.TickUntil(() => Shown(popup.RightPage) != first, 100), "the page stays " + first);
                Assert.Equal(first.x, Shown(popup.RightPage).y);   // 400x300, then 300x400
                Delta.VtClient.IW_Bridge.Instance.BridgeGimmick.SetPDFDisplay(null, false, 0, 0, Delta.VtClient.Gimmick.IW_BridgeGimmick.ViewerType.OldViewer, true);
                Assert.True(EngineLoop.TickUntil(() => popup == null, 100), "the popup stays open");
                Assert.False(Delta.Device.MoveManager.Instance.Avatar.GetComponentInChildren<Animator>().GetBool("Reading"));
            }
            finally
            {
                AppConfig.projectId = project;
            }
        }

        /// <summary>The fault: the question form had no prefab and the stand-in no question box. A presses the question
        /// post, writes a question and sends it: the server keeps it for the post in A's room, and A is told it was sent.</summary>
        [Fact]
        public void QuestionPostPressed_SendsTheQuestionWrittenToTheServer()
        {
            var (a, _, world, _) = JoinBoth(connect: false);
            LogInAgain();
            EnterWorld(a);
            Click("QuestionPost");
            var form = Opened<PopupPost>();
            form.transform.Find("Body").GetComponent<InputField>().text = "Where is booth 1?";
            Press(form, "SendButton");
            Press(PopupManager.Instance.GetPopup<Common2ButtonPopup>(), "Button1");
            Assert.True(EngineLoop.TickUntil(() => ServerLog.Any(l => l.Contains("question to QuestionPost in room " + world + " from ")
                && l.EndsWith(": Where is booth 1?")), 600), Seen);
            Assert.Equal("質問の送信に成功しました。", Opened<PopupCommonOk>().transform.Find("Body").GetComponent<Text>().text);
        }

        /// <summary>The fault: the 3D view had no prefab, so Instantiate(null) threw. A presses the product: the camera
        /// turns to it in the product view mode, showing only the product and its stand on grey; the exit button goes back.</summary>
        [Fact]
        public void ProductPressed_ShowsItInThe3DView_AndExitGoesBack()
        {
            var a = JoinBoth(connect: false).Item1;
            EnterWorld(a);
            StandOwnAvatar(a);   // the view waits until the avatar stands still
            StandInLayers.SetLayerName(9, "Delta_AlwaysDisplay");   // as the Player sets the project's layers
            var camera = Delta.Device.DeviceTypeManager.Instance.Camera_;
            int mask = camera.cullingMask;
            Click("Product");
            var view = Opened<Ui3DView>();
            Assert.Equal(Delta.Device.CameraMode.ViewProduct, Delta.Device.CameraModeManager.CurrentCameraMode);
            Assert.Equal((1 << 9, Color.gray), (camera.cullingMask, camera.backgroundColor));
            Assert.Equal(new[] { "Product", "Stand" }, Object.FindObjectsOfType<Transform>().Where(t => t.gameObject.layer == 9).Select(t => t.name).OrderBy(n => n));
            view.button1.ButtonAction_play();
            Assert.True(EngineLoop.TickUntil(() => Delta.Device.CameraModeManager.CurrentCameraMode == Delta.Device.CameraMode.Normal, 100));
            Assert.Equal(mask, camera.cullingMask);
        }
    }
}
