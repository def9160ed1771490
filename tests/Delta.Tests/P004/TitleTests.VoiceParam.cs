/*
 * Opens the title, opens the voice chat parameter popup from it, and checks that closing the popup
 * removes it from the popup manager within 300 ticks. It uses TitleTests' OpenTitle and Popup
 * helpers.
 */
using Delta.Ui.Title;
using UnityEngine.StandIn;
using Xunit;

namespace Delta.Tests.P004
{
    /// <summary>The title's voice chat parameter popup.</summary>
    public partial class TitleTests
    {
        [Fact]
        public void VoiceChatParameters_OpenFromTheTitle_AndClose()
        {
            var title = OpenTitle();

            title.OpenDebugVoiceChatParam();
            var popup = Popup<DebugVoiceChatParam>();
            Assert.NotNull(popup);
            popup.OnClickClose();
            Assert.True(EngineLoop.TickUntil(() => Popup<DebugVoiceChatParam>() == null, 300));
        }
    }
}
