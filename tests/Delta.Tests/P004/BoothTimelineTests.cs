using System.Linq;
using Delta.Device;
using Delta.Ui.Common;
using Delta.Ui.GameMenu;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace Delta.Tests.P004
{
    /// <summary>The served world's booth and stage light, as the user reaches them (WorldTests' users A and B, with its helpers).</summary>
    public partial class WorldTests
    {
        /// <summary>The fault: the served world had no booth, so the HUD never showed its booth move.</summary>
        [Fact]
        public void TheWorldsBooth_ShowsTheHudsBoothMove_WhichTakesTheUserThere()
        {
            var a = JoinBoth(connect: false).Item1;
            MainMenu.Instance.Top.Initialize();   // as the main scene builds its menus: the booth move starts hidden
            var move = MainMenu.Instance.Top.GetColliderButton(HUDTop.HUDTopType.MoveBooth).gameObject;
            Assert.False(move.activeSelf);
            EnterWorld(a);
            Assert.True(EngineLoop.TickUntil(() => move.activeInHierarchy, 600), Seen);

            // the user presses it, chooses the world's one booth and says yes
            move.GetComponent<UiColliderCallbacker>().ButtonAction_play();
            EngineLoop.Tick(2);
            var booth = PopupManager.Instance.GetPopup<MoveBoothWindow>().GetComponentsInChildren<MoveBoothIcon>().Single();
            Assert.Equal("Booth 1", booth.boothText.text);
            booth.bottonCool.ButtonAction_play();
            EngineLoop.Tick(2);
            PopupManager.Instance.GetPopup<Common2ButtonPopup>().Event1();
            Assert.Equal(new Vector3(5, 0, 20), MoveManager.Instance.AvatarPosTransform.position);
        }

        /// <summary>The fault: the served world had no timeline gimmick, and a scene's director could not name its timeline.</summary>
        [Fact]
        public void PressingTheStageLight_PlaysItsTimelineForTheRoom()
        {
            var (a, b, world, _) = JoinBoth(connect: false);
            EnterWorld(a);
            var peer = JoinB(world, b);
            var stage = GameObject.Find("Stage Light");
            var sync = stage.GetComponent<IwSdk.Component.Gimmick.IW_GimmickSynchronize>();
            Assert.True(EngineLoop.TickUntil(() => sync.EntityID != 0, 600), Seen);

            Click("Stage Light");

            // the play goes out on the light's entity (B gets it) and, back from the room, the clip turns the light red
            var light = stage.GetComponent<Light>();
            Assert.True(EngineLoop.TickUntil(() => light.intensity == 3f, 300), Seen);
            Assert.Equal(Color.red, light.color);
            Assert.True(EngineLoop.TickUntil(() => peer.Of(3).Any(r => r.U64() == sync.EntityID), 300));
            // the clip ends at 2 s: the light's own values again
            Assert.True(EngineLoop.TickUntil(() => light.intensity == 1f, 300));
            Assert.Equal(Color.white, light.color);
        }
    }
}
