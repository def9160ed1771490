using System.IO;
using System.Linq;
using Delta.Ui.Common;
using Delta.Ui.GameMenu;
using Delta.Ui.GameMenu.ShareContent;
using IwSdk.Common.Constant;
using IwSdk.Component.Gimmick.Action;
using UnityEngine;
using UnityEngine.StandIn;
using UnityEngine.UI;
using Xunit;

namespace Delta.Tests.P004
{
    /// <summary>The staff's gimmick settings popup on the served world's content board (WorldTests' users, with its helpers).</summary>
    public partial class WorldTests
    {
        /// <summary>
        /// The fault: the settings popup's view was absent, so pressing the board in edit mode threw. A, staff of the
        /// event's room, turns edit mode on and presses the board: the popup opens on the board's PDF. A chooses a PDF of
        /// one 600x200 page and applies it: the room (B) is told the board's new document, and the board, pressed out of
        /// edit mode, shows its page.
        /// </summary>
        [Fact]
        public void StaffEditMode_TheBoardsSettingsPopupAppliesAChosenPdf_WhichTheBoardShows()
        {
            var (a, b, _, _) = JoinBoth(connect: false);
            Post("login_web_token", "device_password", "user-a", "web_token", "staff-0001-5e2b");
            a["defaultRoom"] = Post("room/allow", "character_uuid", (string)a["characterUuid"], "room_uuid", "6f1c2a4e-0b1d-5e7a-9c3f-2d8e4b6a1c01");
            LogInAgain();
            EnterWorld(a);
            var peer = JoinB((ulong)(int)a["defaultRoom"]["roomId"], b);
            var board = GameObject.Find("ContentBoard");
            Assert.True(EngineLoop.TickUntil(() => board.GetComponentInChildren<IW_GimmickAction_LocalNotify>().NotifyType == IW_LocalNotifyType.Advocacy_WildCard_ModelURL
                && board.GetComponent<IwSdk.Component.Gimmick.IW_GimmickSynchronize>().EntityID != 0, 600), Seen);

            MainMenu.Instance.Bottom.OnGimmickEdit();
            Click("ContentBoard");
            GimmickSettingPopup popup = null;
            Assert.True(EngineLoop.TickUntil(() => (popup = Object.FindObjectOfType<GimmickSettingPopup>()) != null, 600), Seen);
            Assert.True(popup.transform.Find("Window/Scroll/gimmickTypeToggleGroup_/Toggle_Pdf").GetComponent<Toggle>().isOn);

            string flyer = Path.Combine(Data, "flyer.pdf");
            File.WriteAllText(flyer, "%PDF-1.4\n1 0 obj << /Type /Page /MediaBox [0 0 600 200] >> endobj\n%%EOF\n");
            SFB.StandaloneFileBrowser.StandInChoices.Enqueue(flyer);
            Press(popup, "Window/Scroll/PdfSetting/callbackerSelectPdfFile_");
            Press(popup, "Window/callbackerApply_");
            Press(PopupManager.Instance.GetPopup<Common2ButtonPopup>(), "Button1");
            // the room is told: B gets the board's new document in a world message (type 6)
            Assert.True(EngineLoop.TickUntil(() => peer.Of(40).Any(r => r.U16() == 6 && System.Text.Encoding.UTF8.GetString(r.Bytes()).Contains("\"fileName\":\"flyer.pdf\"")), 600), Seen);
            Assert.True(EngineLoop.TickUntil(() => PopupManager.Instance.GetPopup<PopupCommonOk>() != null, 600), Seen);
            PopupManager.Instance.GetPopup<PopupCommonOk>().Decision();
            Press(popup, "Window/callbackerClose_");

            MainMenu.Instance.Bottom.OnGimmickEdit();
            Click("ContentBoard");
            Assert.True(EngineLoop.TickUntil(() => Shown(board.GetComponent<Image>()) == new Vector2Int(600, 200), 600), "the board shows " + Shown(board.GetComponent<Image>()));
        }

        /// <summary>
        /// The fault: a refused upload only wrote a log line, so the progress popup stayed open for good. A applies a web
        /// page to the board, which the server refuses: the progress popup closes, a failure is shown, and the requests
        /// after it go on.
        /// </summary>
        [Fact]
        public void StaffEditMode_ARefusedSettingClosesTheProgressPopupWithAFailure()
        {
            var (a, b, _, _) = JoinBoth(connect: false);
            Post("login_web_token", "device_password", "user-a", "web_token", "staff-0001-5e2b");
            a["defaultRoom"] = Post("room/allow", "character_uuid", (string)a["characterUuid"], "room_uuid", "6f1c2a4e-0b1d-5e7a-9c3f-2d8e4b6a1c01");
            LogInAgain();
            EnterWorld(a);
            var board = GameObject.Find("ContentBoard");
            Assert.True(EngineLoop.TickUntil(() => board.GetComponentInChildren<IW_GimmickAction_LocalNotify>().NotifyType == IW_LocalNotifyType.Advocacy_WildCard_ModelURL, 600), Seen);

            MainMenu.Instance.Bottom.OnGimmickEdit();
            Click("ContentBoard");
            GimmickSettingPopup popup = null;
            Assert.True(EngineLoop.TickUntil(() => (popup = Object.FindObjectOfType<GimmickSettingPopup>()) != null, 600), Seen);
            popup.transform.Find("Window/Scroll/gimmickTypeToggleGroup_/Toggle_Webview").GetComponent<Toggle>().isOn = true;
            popup.transform.Find("Window/Scroll/WebviewSetting/webUrlInputField_").GetComponent<InputField>().text = "https://page.example/";
            Press(popup, "Window/callbackerApply_");
            Press(PopupManager.Instance.GetPopup<Common2ButtonPopup>(), "Button1");
            Assert.True(EngineLoop.TickUntil(() => ServerLog.Any(l => l.Contains("gimmick_content/upload -> ")), 600), Seen);
            Assert.True(EngineLoop.TickUntil(() => PopupManager.Instance.GetPopup<PopupCommonOk>() != null, 600), Seen);
            Assert.Null(PopupManager.Instance.GetPopup<PopupSquareProgress>());

            bool listed = false;
            Delta.Network.WebRequest.WebRequestManager.Instance.StartRequest("voice/channel/list", Delta.Network.WebRequest.WebRequestManager.ReceiveType.Json, new WWWForm(), () => listed = true);
            Assert.True(EngineLoop.TickUntil(() => listed, 600), Seen);
        }
    }
}
