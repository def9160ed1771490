using System.Linq;
using Delta.Avatar;
using Delta.Core.Utility;
using Delta.Network.Container;
using Delta.Network.WebRequest;
using Delta.Ui.Common;
using Delta.Ui.GameMenu;
using Delta.Ui.Login;
using Delta.Ui.World;
using UnityEngine;
using UnityEngine.StandIn;
using UnityEngine.UI;
using Xunit;

namespace Delta.Tests.P004
{
    /// <summary>What an event's operator sets (ServiceSeed.json): a room password, names the users may not change, and a
    /// developer's token, whose holder sees the debug view in the room.</summary>
    public partial class StaffEditTests
    {
        // the events of ServiceSeed.json whose room needs a password and whose names are fixed, and the developer's token
        const string PasswordRoom = "6f1c2a4e-0b1d-5e7a-9c3f-2d8e4b6a1c02", RoomPassword = "2468", DeveloperToken = "dev-0001-3f9d";

        static void Press(Component popup, string button) => popup.transform.Find(button).GetComponent<Button>().onClick.Invoke();

        /// <summary>The room/allow refusal's popup asks for the password (the refusals so far); the user types it and presses OK.</summary>
        void EnterPassword(int refusals, string password)
        {
            Assert.True(EngineLoop.TickUntil(() => ServerLog.Count(l => l.Contains("room/allow -> error -25005")) == refusals, 600), Seen);
            Assert.True(EngineLoop.TickUntil(() => PopupManager.Instance.GetPopup() is Common2ButtonPopup, 600), Seen);
            Press(PopupManager.Instance.GetPopup(), "Button1");
            Assert.True(EngineLoop.TickUntil(() => PopupManager.Instance.GetPopup() is PopupCommonInput, 600), Seen);
            var input = PopupManager.Instance.GetPopup();
            input.transform.Find("InputField").GetComponent<InputField>().text = password;
            EngineLoop.Tick(60);    // a second's typing
            Press(input, "Button1");
        }

        [Fact]
        public void APasswordRoom_RefusesAWrongPassword_AndAdmitsTheRightOne()
        {
            var user = LogIn("password-device", "");
            UserInfoManager.Instance.UserInfo.SetLoginData(user);
            MakeMainScene();
            // the link's room, asked for and joined as the main scene's start does
            RoomInfo room = null;
            WebRequestManager.Instance.StartRequest("room/info", WebRequestManager.ReceiveType.Json, RoomInfoContainer.GetRequestData(PasswordRoom, ""),
                () => room = RoomInfoContainer.GetResponse(WebRequestManager.Instance.JsonText).__dat.room);
            Assert.True(EngineLoop.TickUntil(() => room != null, 600), Seen);
            Assert.True(room.needPassword);
            RoomManager.Join(room, "2", null, null, null, false);

            EnterPassword(1, "1357");
            EnterPassword(2, RoomPassword);
            Assert.True(EngineLoop.TickUntil(() => RoomInfoManager.Instance.IsEnteredRoom, 600), Seen);
            Assert.Equal(RoomPassword, UserInfoManager.Instance.UserInfo.RoomPassword);
            Assert.Equal(2, ServerLog.Count(l => l.Contains("room/allow -> error -25005")));
        }

        [Fact]
        public void AnEventThatFixesNames_RefusesTheFirstName_WithItsErrorPopup_AndTheStartGoesOn()
        {
            var user = LogIn("fixed-name-device", "");
            UserInfoManager.Instance.UserInfo.SetLoginData(user);
            MakeMainScene();
            // the link's event, as the main scene fetches it
            var ticket = TicketGuestContainer.GetRequestData();
            ticket.AddField("event_code", "event_0003");
            bool fetched = false;
            WebRequestManager.Instance.StartRequest(TicketGuestContainer.URL, WebRequestManager.ReceiveType.Json, ticket, () => fetched = true);
            Assert.True(EngineLoop.TickUntil(() => fetched, 600), Seen);

            // the first start's name popup, as the main scene opens it
            bool started = false;
            var names = (PopupFirstStartNameSet)PopupManager.Instance.OpenPopup("Prefab/Menu/PopUp/NameChangePopup");
            names.Initialize(() => started = true, () => started = true);
            EngineLoop.Tick();
            names.GetComponentInChildren<InputField>().text = "Ann";
            names.Decision();
            Assert.True(EngineLoop.TickUntil(() => PopupManager.Instance.GetPopup() is ErrorPopup, 600), Seen);
            Assert.True(ServerSaw("profile/edit -> error -15001"));
            Assert.True(started);

            // its Continue button drops the refused request, and the requests after it go on
            PopupManager.Instance.GetPopup().transform.Find("Button1").GetComponent<UiColliderErrorPopup>().ButtonAction_play();
            bool profile = false;
            WebRequestManager.Instance.StartRequest("my/profile", WebRequestManager.ReceiveType.Json, MyProfileContainer.GetRequestData(), () => profile = true);
            Assert.True(EngineLoop.TickUntil(() => profile, 600), Seen);
            Assert.False(PopupManager.Instance.GetPopup() is ErrorPopup);
        }

        [Fact]
        public void ADeveloper_InTheRoom_SeesTheDebugView_AndOpensItsPanel()
        {
            EnterEventRoom(LogIn("developer-device", DeveloperToken));
            Assert.True(DebugInformation2.HasInstance);
            var debug = DebugInformation2.Instance;
            EngineLoop.Tick(2);

            for (int i = 0; i < 3; i++) debug.transform.Find("Button_Appear").GetComponent<Button>().onClick.Invoke();
            Assert.True(debug.transform.Find("Scroll View").gameObject.activeSelf);
            EngineLoop.Tick();
            Assert.StartsWith("FPS: ", debug.Fps.text);
        }
    }
}
