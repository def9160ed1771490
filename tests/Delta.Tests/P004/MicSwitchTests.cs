/*
 * Checks that the main menu's mic switch toggles mute. It enables voice chat, sets
 * DELTA_VOICE_SERVER to a loopback address, makes the voice service and the main menu from their
 * resources, then clicks the switch twice. Dispose clears the voice engine, the flag and the
 * variable for later tests.
 */
using System;
using Delta.Avatar;
using Delta.Core.Utility;
using Delta.SaveData;
using Delta.Ui.GameMenu.VoiceChat;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace Delta.Tests.P004
{
    /// <summary>The voice chat panel's mic switch in the main menu, over the voice service the boot makes.</summary>
    [Collection("Engine")]
    public class MicSwitchTests : ClientTest
    {
        public override void Dispose()
        {
            mmvv.MMVVEngineManager.Instance.Destroy();
            AppConfig.VoiceChatEnabled = false;
            Environment.SetEnvironmentVariable("DELTA_VOICE_SERVER", null);
            base.Dispose();
        }

        [Fact]
        public void MicSwitch_StartsFromTheSavedSetting_AndTurnsTheMicOnAndOff()
        {
            AppConfig.VoiceChatEnabled = true;
            Environment.SetEnvironmentVariable("DELTA_VOICE_SERVER", "127.0.0.1");
            SaveDataManager.Initialize();
            UnityEngine.Object.Instantiate(Resources.Load("Prefab/MMVV/MMVVServiceManager"));
            var users = UserInfoManager.Instance;   // the boot's, before the main menu comes up
            EngineLoop.Tick();
            UnityEngine.Object.Instantiate(Resources.Load("Prefab/Menu/_Main/MainMenu"));
            EngineLoop.Tick(2);
            var service = MMVVServiceManager.Instance;
            Assert.True(service.GetMicIsMute());   // nothing saved yet: muted
            VoiceChatInfoManager.Instance.voiceChatSwitcherMic.OnClickButton();
            // The first click from the muted start must make both the service and the saved
            // setting read false, so a saved true means muted.
            Assert.False(service.GetMicIsMute() || users.UserInfo.LoadMicSetting());
            VoiceChatInfoManager.Instance.voiceChatSwitcherMic.OnClickButton();
            // The second click must bring both back to true, so the switch toggles rather than
            // only sets.
            Assert.True(service.GetMicIsMute() && users.UserInfo.LoadMicSetting());
        }
    }
}
