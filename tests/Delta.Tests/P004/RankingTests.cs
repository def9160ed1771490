/*
 * Presses the world's Score, Points and Dominant controls as the first user, using helpers from
 * the wider WorldTests class, then reads the texts of the windows they open. Both tests first wait
 * until the score save data reports 10 points, so each window reads a settled score. The second
 * test also posts 30 points for the other user, which gives the dominant ranking two rows to
 * order.
 */
using System.Linq;
using Delta.Ui.Common;
using UnityEngine;
using UnityEngine.StandIn;
using UnityEngine.UI;
using Xunit;

namespace Delta.Tests.P004
{
    /// <summary>The served world's point and dominant ranking presses, pressed by user A (WorldTests' users, with its helpers).</summary>
    public partial class WorldTests
    {
        [Fact]
        public void PressingPoints_OpensThePointWindowWithTheUsersPoints()
        {
            var (a, _, _, _) = JoinBoth(connect: false);
            LogInAgain();
            EnterWorld(a);
            var score = GameObject.Find("Score").GetComponent<IwSdk.Component.SaveData.IW_SaveData>();
            Click("Score");
            Assert.True(EngineLoop.TickUntil(() => score.CurrentPoint() == 10, 600), Seen);

            Click("Points");
            var window = PopupManager.Instance.GetPopup<PointWindow>();
            // Comparing the three texts as one tuple makes a failure show all of them at once.
            Assert.Equal(("Your points", "Score  10 / 100\n", "現在のポイント     10 / 100"), (window.titleText.text, window.pointText.text, window.totalText.text));
        }

        [Fact]
        public void PressingDominant_RanksTheRoom_AndItsMembersBoardsShowTheRows()
        {
            var (a, b, world, _) = JoinBoth(connect: false);
            LogInAgain();
            EnterWorld(a);
            var peer = JoinB(world, b);
            // The other user's 30 points sit above the first user's 10, which fixes the row order
            // asserted below.
            Post("mission/update", "character_uuid", (string)b["characterUuid"], "event_id", "0", "room_id", world.ToString(), "key", "score", "point", "30");
            var score = GameObject.Find("Score").GetComponent<IwSdk.Component.SaveData.IW_SaveData>();
            Click("Score");
            Assert.True(EngineLoop.TickUntil(() => score.CurrentPoint() == 10, 600), Seen);

            // the room is told the ranking (world message 7), and A's board shows its rows
            Click("Dominant");
            RankingUIController board = null;
            // The predicate assigns board while it searches, so the found controller is ready to
            // use once the wait ends.
            Assert.True(EngineLoop.TickUntil(() => (board = Object.FindObjectOfType<RankingUIController>()) != null, 600), Seen);
            var window = board.GetComponent<RankingWindow>();
            Assert.Equal("Dominant ranking", window.titleText.text);
            // Rows run from highest to lowest: the other user's 30 ranks first and the first
            // user's 10 ranks second.
            Assert.Equal(new[] { "1  30", "2  10" }, window.content.GetComponentsInChildren<Text>().Select(t => t.text));
            // The board must sit under a parent placed at the scene's Ranking Board object.
            Assert.Equal(GameObject.Find("Ranking Board").transform.position, board.transform.parent.position);
            Assert.Contains(peer.Of(40), r => r.U16() == 7);
        }
    }
}
