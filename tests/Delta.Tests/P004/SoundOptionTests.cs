using System.Collections;
using Delta.Core.Utility;
using Delta.SaveData;
using Delta.Sound;
using Delta.Ui.Common;
using Delta.Ui.GameMenu;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.StandIn;
using Xunit;

namespace Delta.Tests.P004
{
    /// <summary>
    /// The option page's sound rows, made from the shipped Option view as the game menu opens it: a volume the user
    /// moves is saved for the character and applied to the shipped mixer, and the settings read at the next start put
    /// it back on the mixer and on the page.
    /// </summary>
    [Collection("Engine")]
    public class SoundOptionTests : ClientTest
    {
        readonly string uuid = "sound-" + System.Guid.NewGuid().ToString("N");

        /// <summary>The shipped mixer, as the sound manager loads it.</summary>
        static AudioMixer Mixer => Resources.Load<AudioMixer>("Sound/AudioMixer");

        public override void Dispose()
        {
            AsAtANewStart();
            base.Dispose();
        }

        /// <summary>What a new process has: the mixer asset at its snapshot (it stays loaded for this process), the
        /// settings and the character's save data not read yet.</summary>
        void AsAtANewStart()
        {
            foreach (var type in System.Enum.GetNames(typeof(AudioType))) Mixer.SetFloat(type + "Volume", 0f);
            const System.Reflection.BindingFlags Static = System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static;
            ((IDictionary)typeof(SaveDataManager).GetField("UserSaveData", Static).GetValue(null)).Remove(uuid);
            typeof(AppConfig).GetField("instance_", Static).SetValue(null, null);
        }

        /// <summary>The option page as the user opens it from the menu, on its SOUND tab.</summary>
        static MenuOption OpenSoundTab()
        {
            MainMenu.Instance.GameMenu.OpenMenu(UiColliderMenu.MenuObjectType.Option);
            EngineLoop.Tick(2);
            var page = (MenuOption)MainMenu.Instance.GameMenu.GetMenuObj(UiColliderMenu.MenuObjectType.Option);
            page.transform.Find("Tabs/SOUND").GetComponent<UiColliderOption>().ButtonAction_play();
            return page;
        }

        [Fact]
        public void AVolumeMovedOnThePage_IsSavedAndMixed_AndRestoredAtTheNextStart()
        {
            SaveDataManager.Initialize();
            var users = Delta.Avatar.UserInfoManager.Instance;
            EngineLoop.Tick();
            users.UserInfo.SetLoginData(new Delta.Avatar.LoginInfomation { characterUuid = uuid });
            var scene = new GameObject("MainScene").AddComponent<MainScene>();
            scene.enabled = false;   // the scene's object as the scene gives it; its boot is not run here
            scene.defaultLight = new GameObject("Light");
            MakeMainScene();
            MainMenu.Instance.Initialize();
            EngineLoop.Tick(3);
            var master = OpenSoundTab().transform.Find("OptionContent/snd_Master").GetComponent<UiSoundSlider>();
            Assert.True(master.SoundSlider.gameObject.activeInHierarchy);

            // the user drags the master volume to 0.3; the page's slider calls the page with its row
            master.SoundSlider.value = 0.3f;
            master.GetComponentInParent<MenuOption>().ChangeSoundSliderValue(master);
            Assert.Equal("30", master.SoundText.text);
            Assert.True(Mixer.GetFloat("MASTERVolume", out float db));
            Assert.Equal(20f * Mathf.Log10(0.3f), db, 3);

            // the next start reads the settings from the saved data and applies them, as the main scene does
            AsAtANewStart();
            AppConfig.Instance.RestoreEnvSetting();
            AppConfig.Instance.Reflect();
            Assert.Equal(0.3f, IWSound.GetMixerVolume(AudioType.MASTER), 3);
            MainMenu.Instance.GameMenu.Close();
            EngineLoop.Tick(3);
            Assert.Equal("30", OpenSoundTab().transform.Find("OptionContent/snd_Master").GetComponent<UiSoundSlider>().SoundText.text);
        }
    }
}
