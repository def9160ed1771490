using System;
using System.Text;
using Delta.Avatar;
using Delta.Core.Utility;
using Delta.Ui.World;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace Delta.Tests.P004
{
    /// <summary>The served world's video monitor, seen by user A (WorldTests' users, with its helpers).</summary>
    public partial class WorldTests
    {
        /// <summary>
        /// The faults: the stand-in had no monitor list, the world no video player and the full-size screen no view. A
        /// enters the room and walks into the monitor's play area: its screen plays the room's video from the list; the
        /// operator's change of the list reloads it for the room, and the screen plays the new video; a tap on the screen
        /// shows it full size.
        /// </summary>
        [Fact]
        public void EnteringTheMonitorsArea_PlaysTheRoomsVideo_AChangedListReloadsIt_AndATapShowsItFullSize()
        {
            var a = JoinBoth(connect: false).Item1;
            EnterWorld(a);
            Assert.True(EngineLoop.TickUntil(() => VideoSelector.GetUMP_EX("Monitor") != null, 600), Seen);
            var monitor = VideoSelector.GetUMP_EX("Monitor");
            string web = "http://127.0.0.1:" + Server.HttpPort + "/";
            Assert.Equal(web + "video/monitor-1.mp4", monitor.Path);

            // A's mover (on the players' layer) walks into the area from behind it
            StandInLayers.SetLayerName(8, "Delta_Player");
            var mover = new GameObject("AvatarPos") { layer = 8 };
            mover.transform.position = new Vector3(0, 0, -10);
            mover.AddComponent<CharacterController>().Move(new Vector3(0, 0, 8));
            bool Plays(string url) => monitor.Path == url && monitor.screen.Player != null && monitor.screen.Player.Control.IsPlaying();
            Assert.True(EngineLoop.TickUntil(() => Plays(web + "video/monitor-1.mp4"), 900), Seen);

            // the operator changes the room's list: the room reloads the monitor and plays the new video
            Post("monitor/update", "room_id", (string)a["defaultRoom"]["roomId"], "monitor_name", "Monitor", "windows_url", web + "video/monitor-2.mp4");
            Assert.True(EngineLoop.TickUntil(() => Plays(web + "video/monitor-2.mp4"), 900), Seen);

            // the user taps the playing screen: the full-size screen shows its video
            var camera = Delta.Device.DeviceTypeManager.Instance.Camera_;
            StandInInput.SetMousePosition(camera.WorldToScreenPoint(monitor.screen.transform.position));
            StandInInput.SetMouseButton(0, true);
            EngineLoop.Tick(2);
            StandInInput.SetMouseButton(0, false);
            Assert.True(EngineLoop.TickUntil(() => VideoSelector.fullsizeScreen != null, 60), "EventSystem " + (UnityEngine.EventSystems.EventSystem.current != null));
            Assert.Same(monitor.ump, VideoSelector.fullsizeScreen.GetComponentInChildren<RenderHeads.Media.AVProVideo.DisplayUGUI>().Player);
        }

        /// <summary>
        /// The room pauses the monitor while A is still outside its area, where no player is made for it: the pause is
        /// kept for the monitor and nothing throws.
        /// </summary>
        [Fact]
        public void APauseOfTheMonitor_WhileAIsOutsideItsArea_IsKeptForIt()
        {
            var a = JoinBoth(connect: false).Item1;
            EnterWorld(a);
            Assert.True(EngineLoop.TickUntil(() => VideoSelector.GetUMP_EX("Monitor") != null, 600), Seen);
            var monitor = VideoSelector.GetUMP_EX("Monitor");
            Assert.Null(monitor.ump);

            var users = SingletonMonoBehaviour<UserInfoManager>.Instance;
            string pause = "{\"event_id\":" + users.eventTicketInfo.eventId + ",\"room_id\":" + users.UserInfo.JoinRoomInfo.roomId
                + ",\"monitor_name\":\"Monitor\",\"status\":2}";
            ClientReceiver.recv_world_message(IntPtr.Zero, 2, Encoding.UTF8.GetBytes(pause));
            Assert.True(monitor.RemotePause);
        }
    }
}
