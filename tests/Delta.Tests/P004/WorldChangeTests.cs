using System.Linq;
using System.Reflection;
using Delta.Avatar;
using Delta.Network.Container;
using Delta.Ui.Common;
using Delta.VtClient;
using IwSdk.Component.Gimmick.Action;
using IwSdk.Component.Gimmick.Gadget;
using IwSdk.Component.Gimmick.World;
using UnityEngine;
using UnityEngine.StandIn;
using UnityEngine.UI;
using Xunit;

namespace Delta.Tests.P004
{
    /// <summary>The served world's world gate (to the night hall, a world with the NACHour flag), book stand and OBS panel,
    /// used by user A (WorldTests' users, with its helpers).</summary>
    public partial class WorldTests
    {
        /// <summary>A enters from the event's link (holding the event's ticket) and its world.</summary>
        void EnterWithTheEventsTicket(Newtonsoft.Json.Linq.JObject a)
        {
            var ticket = Post("ticket/guest", "character_uuid", (string)a["characterUuid"], "event_code", "event_0001");
            UserInfoManager.Instance.eventTicketInfo = JsonUtility.FromJson<EventTicketInfo>(ticket["eventTicketInfo"].ToString());
            LogInAgain();
            EnterWorld(a);
        }

        static T Opened<T>() where T : Object
        {
            T found = null;
            Assert.True(EngineLoop.TickUntil(() => (found = Object.FindObjectOfType<T>()) != null, 600), typeof(T).Name + " not open");
            return found;
        }

        [Fact]
        public void WorldGate_TakesTheEventsTicketHolderToTheNightHall()
        {
            var (a, _, _, _) = JoinBoth(connect: false);
            EnterWithTheEventsTicket(a);

            Click("WorldGate");
            Assert.True(EngineLoop.TickUntil(() => IW_World.GetWorld()?.name == "Night Hall" && IWClient.Instance.inRoom, 1200), Seen);
            Assert.Equal(GameServer.HttpApi.NightHallRoomUuid, UserInfoManager.Instance.UserInfo.JoinRoomInfo.roomUuid);
            Assert.Equal(GameServer.HttpApi.NightWorldBinaryCode, UserInfoManager.Instance.UserInfo.JoinRoomInfo.binaryCode);
        }

        /// <summary>A my-room door for a named room asks room/info for it and takes the user there. The fault: the door
        /// picked the room and did nothing.</summary>
        [Fact]
        public void MyRoomDoor_ForANamedRoom_AsksForItAndTakesTheUserThere()
        {
            var (a, _, _, _) = JoinBoth(connect: false);
            EnterWithTheEventsTicket(a);

            var door = new GameObject("door").AddComponent<IW_Door>();
            void Set(string field, object value) => typeof(IW_Door).GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(door, value);
            Set("warpRoomType_", IW_Door.eRoomType.ROOM_TYPE_MYROOM);
            Set("doorAnyUserId_", GameServer.HttpApi.NightHallRoomUuid);
            Set("actionWorldChange_", door.gameObject.AddComponent<IW_GimmickAction_WorldChange>());
            string asked = null;
            door.apiSuccess_ = (d, uuid) => asked = uuid;
            var bridge = IW_Bridge.Instance.BridgeGimmick;                // the door's room-door action, as SetRoomDoor passes it on
            bridge.GetType().GetMethod("ChangeRoomCheck", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(bridge, new object[] { door });
            Assert.True(EngineLoop.TickUntil(() => IW_World.GetWorld()?.name == "Night Hall" && IWClient.Instance.inRoom, 1200), Seen);
            Assert.Equal(GameServer.HttpApi.NightHallRoomUuid, asked);
        }

        [Fact]
        public void WorldGate_WithoutTheEventsTicket_ShowsTheEventsAreaAndItsTicketCheckKeepsTheUserOut()
        {
            var (a, _, _, _) = JoinBoth(connect: false);
            UserInfoManager.Instance.eventTicketInfo = new EventTicketInfo();   // entered without a ticket: a room outside any event
            LogInAgain();
            EnterWorld(a);

            Click("WorldGate");
            var popup = Opened<PopupSetWorld>();
            Assert.Equal("event 1", popup.transform.Find("EventName").GetComponent<Text>().text);
            Assert.Equal("Night hall", popup.transform.Find("AreaName").GetComponent<Text>().text);
            popup.Event1();   // OK
            var notice = Opened<PopupCommonOk>();
            Assert.True(ServerSaw("ticket/check"));
            Assert.Equal("text_ui_custom_iw_bridgegimmickaction_6_1", notice.transform.Find("Body").GetComponent<Text>().text);   // no ticket
            Assert.Equal("World", IW_World.GetWorld().name);
        }

        /// <summary>An event whose ticket has no start date (the server sends it empty): the world change popup opens
        /// with its date line hidden. The fault: the empty date became 0001/01/01 0:00 in Japan time, before the earliest
        /// time there is, and the popup threw.</summary>
        [Fact]
        public void WorldChangePopup_ForATicketWithoutAStartDate_OpensWithoutItsDates()
        {
            var popup = Object.Instantiate(Resources.Load("Prefab/Menu/Popup/SetWorldPopup") as GameObject).GetComponent<PopupSetWorld>();

            popup.SetInfo(new EventTicketInfo { name = "event 1", startDate = "", endDate = "", periodSetting = 0 }, new EventAreaInfo { name = "Night hall" });

            Assert.False(popup.transform.Find("Date").gameObject.activeSelf);
        }

        [Fact]
        public void NightHall_ItsNACHourFlagAsksTheUsersAgeOnce()
        {
            var (a, _, _, _) = JoinBoth(connect: false);
            EnterWithTheEventsTicket(a);
            Click("WorldGate");
            Assert.True(EngineLoop.TickUntil(() => IW_World.GetWorld()?.name == "Night Hall", 1200), Seen);
            // the night hall's loading screen asks the age as it starts to fade in
            Delta.Ui.Common.Loading.LoadManager.Instance.fadeinStartingEvent(ok => { });

            Opened<PopupAgeLimit>().OnClickOk();
            Assert.True(EngineLoop.TickUntil(() => Delta.SaveData.SaveDataManager.GetBool_UserData((string)a["characterUuid"], "AgeLimitCheck", false), 60));
            Assert.True(RoomInfoManager.Instance.ageLimitRoomFlag);
        }

        [Fact]
        public void BookStand_OffersItsChoices_AndBuyingOpensTheShopsPage()
        {
            var (a, _, _, _) = JoinBoth(connect: false);
            EnterWorld(a);

            Click("BookStand");
            var popup = Opened<Common4ButtonPopup>();
            var choices = popup.GetComponentsInChildren<UiColliderCallbacker>().Select(b => b.GetComponentInChildren<Text>().text).ToArray();
            Assert.Equal(new[] { "BOOTHで購入する", "サンプルを立ち読みする" }, choices.Skip(1));
            Press(popup, "Button2");
            Assert.True(EngineLoop.TickUntil(() => ServerSaw("shop/stand-in-product-1"), 600), Seen);
        }

        /// <summary>The fault: the sample choice dropped the guid it was handed and looked for a display the stand lacks, so
        /// nothing opened. The sample (pages of 300x600 and 600x300) is downloaded and shown full screen, page 1; next turns it.</summary>
        [Fact]
        public void BookStand_ReadingTheSampleShowsTheStandsPdfFullScreen_AndItsPageTurns()
        {
            EnterWorld(JoinBoth(connect: false).Item1);

            Click("BookStand");
            Press(Opened<Common4ButtonPopup>(), "Button3");
            var viewer = Opened<Delta.Ui.GameMenu.ShareContent.PdfContentViewer>();
            Assert.True(ServerSaw("gimmick_content/download/pdf/world/BookStand/1/BookStand-sample.pdf"));
            var screen = viewer.transform.Find("screen_").GetComponent<Image>();
            Assert.Equal(new Vector2Int(512, 1024), Shown(screen));   // page 1, 1024 high
            Press(viewer, "callbackerNext_");
            Assert.Equal(new Vector2Int(2048, 1024), Shown(screen));
        }

        [Fact]
        public void ObsPanel_GetsItsOperationUI_WithItsStreamsAndCameras()
        {
            var (a, _, _, _) = JoinBoth(connect: false);
            EnterWorld(a);

            var ui = GameObject.Find("OBS Panel").GetComponentInChildren<IW_BridgeGimmickLiveFloorUI>();
            Assert.NotNull(ui);
            string[] Labels(Transform list) => list.GetComponentsInChildren<Button>().Select(b => b.GetComponentInChildren<Text>().text).ToArray();
            var obs = GameObject.Find("OBS Panel").GetComponent<IwSdk.Component.Gimmick.Gadget.IW_StreamingOBS>();
            Assert.Equal(obs.obsDefaultURLs_, Labels(ui.urlViewTrans_));
            Assert.Equal(new[] { "Active Camera Data _0", "Active Camera Data _1" }, Labels(ui.camViewTrans_));
        }

        /// <summary>The fault: the stream controller dropped the panel it is handed, so nothing joined the panel's buttons. An
        /// address (a row's or a typed one; an empty one none) streams on the monitor; a camera set-up makes its object the
        /// active one; the timeline's play and stop run the live timeline on the stage light (stopped, its light's own values
        /// again); the bust-up button points the monitor's selfie camera at the user's avatar.</summary>
        [Fact]
        public void ObsPanel_ItsButtonsStream_SwitchCameras_RunTheTimeline_AndTakeTheBustUp()
        {
            var a = JoinBoth(connect: false).Item1;
            EnterWorld(a);
            StandOwnAvatar(a);
            var panel = GameObject.Find("OBS Panel");
            var obs = panel.GetComponent<IwSdk.Component.Gimmick.Gadget.IW_StreamingOBS>();
            var ui = panel.GetComponentInChildren<IW_BridgeGimmickLiveFloorUI>();
            var video = panel.GetComponentInChildren<UnityEngine.Video.VideoPlayer>();
            void Press(Transform button) => button.GetComponent<Button>().onClick.Invoke();
            Transform Row(Transform list, string label) => list.GetComponentsInChildren<Text>().Single(t => t.text == label).transform.parent;

            Press(Row(ui.urlViewTrans_, obs.obsDefaultURLs_[1]));
            Assert.Equal(obs.obsDefaultURLs_[1], video.url);
            Assert.True(video.isPlaying);
            ui.urlInputText_.text = "http://127.0.0.1:8080/live/typed";
            Press(ui.urlAnySend_.transform);
            Assert.Equal("http://127.0.0.1:8080/live/typed", video.url);
            ui.urlInputText_.text = "";
            Press(ui.urlAnySend_.transform);
            Assert.Equal("http://127.0.0.1:8080/live/typed", video.url);

            bool[] Active() => new[] { "Camera 1", "Camera 2" }.Select(n => panel.transform.Find(n).gameObject.activeSelf).ToArray();
            Press(Row(ui.camViewTrans_, "Active Camera Data _1"));
            Assert.Equal(new[] { false, true }, Active());
            Press(Row(ui.camViewTrans_, "Active Camera Data _0"));
            Assert.Equal(new[] { true, false }, Active());

            var light = GameObject.Find("Stage Light").GetComponent<Light>();
            var director = GameObject.Find("Live Timeline").GetComponent<UnityEngine.Playables.PlayableDirector>();
            Press(ui.transform.Find("Timeline/Play"));
            Assert.True(EngineLoop.TickUntil(() => light.intensity == 3f, 300), Seen);
            Press(ui.transform.Find("Timeline/Stop"));
            Assert.True(EngineLoop.TickUntil(() => director.state != UnityEngine.Playables.PlayState.Playing && light.intensity == 1f, 60), Seen);
            Assert.Equal(Color.white, light.color);

            Press(ui.camBastupSet_.transform);
            Assert.True(EngineLoop.TickUntil(() => obs.SelfieCamera != null, 600), Seen);
            Assert.NotNull(obs.SelfieCamera.GetComponent<IwSdk.Component.Gimmick.Gadget.IW_AvatarSelfieCameraSync>());
        }
    }
}
