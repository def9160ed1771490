using System.Linq;
using Delta.Avatar;
using Delta.Core.Utility;
using Delta.Network.RealTime;
using Delta.Ui.Common;
using Delta.Ui.GameMenu;
using UnityEngine;
using UnityEngine.StandIn;
using UnityEngine.UI;
using Xunit;

namespace Delta.Tests.P004
{
    /// <summary>The served world's intercom and ranking gimmicks, pressed by user A (WorldTests' users, with its helpers).</summary>
    public partial class WorldTests
    {
        /// <summary>A logs in again (new keys), so that the server, which takes a request naming no account as the latest
        /// login's, takes A's client's requests as A's.</summary>
        void LogInAgain()
        {
            var again = Post("login", "device_password", "user-a");
            var login = UserInfoManager.Instance.UserInfo.LoginInfo;
            login.accountToken = (string)again["accountToken"];
            login.accessKey = (ulong)again["accessKey"];
        }

        [Fact]
        public void PressingTheWorldsIntercom_CallsTheRoomsStaff()
        {
            var (a, b, world, _) = JoinBoth(connect: false);
            var staff = JoinB(world, b);   // the room's first member: its intercom's staff
            LogInAgain();
            var project = AppConfig.projectId;
            AppConfig.projectId = AppConfig.ProjectId.Life;   // the intercom is Life's
            try
            {
                CallIntercomManager.Setup();   // as AppStarter does
                EnterWorld(a);   // the room join sets the intercom up: A is a guest
                var intercom = CallIntercomManager.Instance;
                Assert.True(EngineLoop.TickUntil(() => intercom.normalUserController != null && intercom.intercomData?.Count == 1, 600), Seen);

                Click("Intercom");
                Assert.True(intercom.normalUserController.isPushCallButton);
                Assert.Equal("呼出中です。今しばらくお待ちください。", intercom.intercomPopup.popupObj.transform.Find("BG/Frame/TitleBar/title").GetComponent<Text>().text);
                // the staff gets the call: from A, for the world's intercom
                ulong self = IWClient.Instance.PlayerEntityID;
                bool Called(GameServer.FieldReader r) => r.U64() == self && r.U16() == (ushort)MunObjSync.NearcastType.CALLINTERCOM_APPLY;
                Assert.True(EngineLoop.TickUntil(() => staff.Of(3).Any(Called), 600), Seen);
                var call = staff.Of(3).First(Called).Bytes();
                string from = "", name = "";
                MrsGen.get_str(call, 2, ref from, 64);
                uint nameAt = 70 + (uint)MrsGen.get_i32(call, 66);
                MrsGen.get_str(call, nameAt + 4, ref name, (uint)MrsGen.get_i32(call, nameAt));
                Assert.Equal(((string)a["characterUuid"], "Intercom"), (from, name));
            }
            finally
            {
                AppConfig.projectId = project;
            }
        }

        [Fact]
        public void PressingTheWorldsIntercom_WhoseHoursRunFromOneHourToTheSameHourNextDay_CallsTheStaffAtAnyOtherHour()
        {
            var (a, b, world, _) = JoinBoth(connect: false);
            JoinB(world, b);   // the room's first member: its intercom's staff
            LogInAgain();
            var project = AppConfig.projectId;
            AppConfig.projectId = AppConfig.ProjectId.Life;
            try
            {
                CallIntercomManager.Setup();
                EnterWorld(a);
                var intercom = CallIntercomManager.Instance;
                Assert.True(EngineLoop.TickUntil(() => intercom.normalUserController != null && intercom.intercomData?.Count == 1, 600), Seen);

                // the room's hours change to hh:30 until hh:15 the next day, hh twelve hours from now: open now
                int hour = (System.DateTime.Now.Hour + 12) % 24;
                intercom.WorldMessageIntercom(new IntercomMessageData { intercomName = "Intercom", characterUuids = new[] { (string)b["characterUuid"] }, startTime = hour + ":30", endTime = hour + ":15" });
                Click("Intercom");
                Assert.True(intercom.normalUserController.isPushCallButton);
                Assert.Equal("呼出中です。今しばらくお待ちください。", intercom.intercomPopup.popupObj.transform.Find("BG/Frame/TitleBar/title").GetComponent<Text>().text);
            }
            finally
            {
                AppConfig.projectId = project;
            }
        }

        [Fact]
        public void PressingTheWorldsScoreThenItsRanking_ShowsTheUsersPlaceInTheRoom()
        {
            var (a, b, world, _) = JoinBoth(connect: false);
            LogInAgain();
            EnterWorld(a);
            Post("mission/update", "character_uuid", (string)b["characterUuid"], "event_id", "0", "room_id", world.ToString(), "key", "score", "point", "30");

            // A's press on the score adds its 10 points; its press on the ranking shows A second of the room's two
            var score = GameObject.Find("Score").GetComponent<IwSdk.Component.SaveData.IW_SaveData>();
            Click("Score");
            Assert.True(EngineLoop.TickUntil(() => score.CurrentPoint() == 10, 600), Seen);
            Click("Ranking");
            RankingWindow window = null;
            Assert.True(EngineLoop.TickUntil(() => (window = Object.FindObjectOfType<RankingWindow>()) != null, 600), Seen);
            Assert.Equal("Score ranking", window.titleText.text);
            Assert.Equal("2  10", window.myselfText.text);
            // and the room's rows, from what the ranking kept
            Assert.Equal(new[] { "1  30", "2  10" }, window.content.GetComponentsInChildren<Text>().Select(t => t.text));
        }
    }
}
