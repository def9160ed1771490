using Delta.Avatar;
using Delta.EditMode;
using Delta.Network.Container;
using Delta.Network.WebRequest;
using Delta.Ui.Common;
using Delta.Ui.GameMenu;
using IwSdk.Component.Area;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace Delta.Tests.P004
{
    /// <summary>An event's staff, who log in from its link with the token the event gave them, and the edit menu of its room.</summary>
    [Collection("Engine")]
    public partial class StaffEditTests : ClientTest
    {
        // the event of ServiceSeed.json, its room and the tokens it gave to a guest and to staff
        const string EventRoom = "6f1c2a4e-0b1d-5e7a-9c3f-2d8e4b6a1c01", GuestToken = "guest-0001-a7c3", StaffToken = "staff-0001-5e2b";
        readonly bool savedSsl = WebRequestManager.SSLEnabled;

        public override void Dispose()
        {
            foreach (var go in Object.FindObjectsOfType<GameObject>())
                if (go != null && go.transform.parent == null) Object.DestroyImmediate(go);
            WebRequestManager.SSLEnabled = savedSsl;
            base.Dispose();
        }

        /// <summary>A device logs in from the event's link with its token, as the main scene's login does.</summary>
        static LoginInfomation LogIn(string device, string token)
        {
            WebRequestManager.SSLEnabled = false;
            Delta.SaveData.SaveDataManager.Initialize();
            _ = UserInfoManager.Instance;
            EngineLoop.Tick();
            LoginWebTokenData login = null;
            WebRequestManager.Instance.StartRequest(LoginWebTokenContainer.URL, WebRequestManager.ReceiveType.Json, LoginWebTokenContainer.GetRequestData(device, "", token),
                () => login = LoginWebTokenContainer.GetResponse().__dat);
            Assert.True(EngineLoop.TickUntil(() => login != null, 600));
            return new LoginInfomation { accountToken = login.accountToken, characterUuid = login.characterUuid, characterId = login.characterId, accessKey = login.accessKey };
        }

        /// <summary>The user enters the event's room: its main scene, and the room's info asked for as the room join does.</summary>
        void EnterEventRoom(LoginInfomation user)
        {
            UserInfoManager.Instance.UserInfo.SetLoginData(user);
            MakeMainScene();
            MainMenu.Instance.Bottom.Initialize();
            UserInfoManager.Instance.UserInfo.SetJoinRoomInfo(new RoomInfo { roomUuid = EventRoom }, "");
            RoomInfoManager.Instance.Initialize();
            Assert.True(EngineLoop.TickUntil(() => RoomInfoManager.Instance.IsEnteredRoom, 600), Seen);
            EngineLoop.Tick();
        }

        static GameObject GimmickEditButton => MainMenu.Instance.transform.Find("HUD/Bottom/GimmickEdit").gameObject;

        [Fact]
        public void Staff_GetTheEditButton_OpenTheEditMenu_AndSwitchOffTheRoomsNoSpeakingArea()
        {
            var staff = LogIn("staff-device", StaffToken);
            EnterEventRoom(staff);
            Assert.True(GimmickEditButton.activeSelf);

            // the world's no-speaking area, and the room's realtime world joined, as the world join does
            var area = new GameObject("Quiet area").AddComponent<IW_NotSpeakerArea>();
            JoinRealtime(RoomInfoManager.Instance.roomInfo.roomId, (ulong)staff.characterId, staff.accessKey);
            EditModeManager.Instance.WorldJoinSetUp();
            GimmickEditButton.GetComponent<UiColliderCallbacker>().ButtonAction_play();
            var menu = EditModeManager.Instance.getEditUI;
            Assert.True(menu.gameObject.activeSelf);

            // its list's area unticked and sent: the server tells the room, and the area goes
            menu.transform.Find("Footer/NotSpeakerAreaEditOn").GetComponent<UiColliderCallbacker>().ButtonAction_play();
            menu.GetComponentInChildren<NotSpeakerAreaElement>().transform.Find("CheckBox").GetComponent<UiColliderCallbacker>().ButtonAction_play();
            menu.transform.Find("Footer/SendApplicationButton").GetComponent<UiColliderCallbacker>().ButtonAction_play();
            PopupManager.Instance.GetPopup<Common2ButtonPopup>().transform.Find("Button1").GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
            Assert.True(EngineLoop.TickUntil(() => !area.gameObject.activeSelf, 600), Seen);
        }

        [Fact]
        public void AGuestInTheStaffsRoom_GetsNoEditButton()
        {
            LogIn("staff-device", StaffToken);
            EnterEventRoom(LogIn("guest-device", GuestToken));
            Assert.Single(RoomInfoManager.Instance.roomInfo.staffCharacters);
            Assert.False(GimmickEditButton.activeSelf);
        }
    }
}
