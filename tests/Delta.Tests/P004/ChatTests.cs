using System.Linq;
using Delta.Core.Utility;
using Delta.Network.RealTime;
using Delta.Ui.GameMenu;
using iw;
using UnityEngine;
using UnityEngine.StandIn;
using UnityEngine.UI;
using Xunit;

namespace Delta.Tests.P004
{
    /// <summary>Room chat between WorldTests' users A and B, with its helpers: what A's screen shows of B's line.</summary>
    public partial class WorldTests
    {
        [Fact]
        public void ChatLineOfTheOther_ShowsInItsBalloonAndAsARowOfTheChatLog()
        {
            var (a, b, world, peer) = JoinBoth();
            NetworkPlayerManager.Instance.CreateVcObj();
            // the chat log opens on its room log tab, as the room join opens it (public chat on, as the saved settings' restore sets it)
            AppConfig.OpenMessageUsageEnabledId = AppConfig.MessageUsageEnabledId.All;
            MainMenu.Instance.PileUp.OpenPileUpLeft(PileUpArea.Type.ChatLog, PileUpArea.UserListMode.Normal);
            AppConfig.OpenMessageUsageEnabledId = AppConfig.MessageUsageEnabledId.None;

            // B stands in the world with its avatar
            var other = ShowB(b, peer);
            Assert.True(EngineLoop.TickUntil(() => other.avatarObj != null, 600), string.Join("\n", ServerLog));

            // B's room line, written as the client writes one
            var line = JsonUtility.ToJson(new IWClient.TextChatMessage("m1", "hi A", "", (string)b["characterUuid"], "", "B", false, false));
            WordChecker.AddFieldString(ref line, ((int)ClientReceiver.ChannelType.C_WORLD).ToString());
            Client.send_text_chat(peer.Conn, (byte)ClientReceiver.ChannelType.C_WORLD, System.Text.Encoding.UTF8.GetBytes(line), 0);

            // A sees it over B's avatar and as a row of the chat log's room tab
            var balloon = other.GetComponentInChildren<Delta.Ui.World.TextChatText>();
            Assert.True(EngineLoop.TickUntil(() => balloon.GetComponentInChildren<Text>()?.text == "hi A", 600), string.Join("\n", ServerLog));
            var rows = MainMenu.Instance.PileUp.GetPileUpLeftUI(PileUpArea.Type.ChatLog).GetComponentsInChildren<UiRTLogNode>();
            Assert.Equal("m1", Assert.Single(rows).GetLogNodeData().msg_uuid);
            Assert.EndsWith("[B]</color> hi A", rows[0].GetComponentsInChildren<Text>().Single().text);
        }
    }
}
