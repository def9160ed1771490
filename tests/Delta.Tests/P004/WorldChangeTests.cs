using System.Linq;
using Delta.Avatar;
using Delta.Network.Container;
using Delta.Ui.Common;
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
            Assert.Equal(new[] { "Active Camera Data _0" }, Labels(ui.camViewTrans_));
        }
    }
}
