/*
 * Drives four user flows in the main scene through the client's real UI: deleting the account from
 * the option page, the HUD's loudspeaker list, the applause emote's sound, and closing the menu
 * while the own avatar is being changed. Each test logs a device in, works the UI by calling the
 * handlers behind its buttons, ticks frames, and then checks popups, component state or the
 * server's log. The avatar test changes an environment variable and static AppConfig fields, and a
 * finally block resets them so later tests see the basic flow.
 */
using System.Collections.Specialized;
using System.Linq;
using System.Net;
using Delta.Avatar;
using Delta.Core.Language;
using Delta.Core.Utility;
using Delta.Network.Container;
using Delta.Network.RealTime;
using Delta.Network.WebRequest;
using Delta.Ui.Common;
using Delta.Ui.GameMenu;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.StandIn;
using UnityEngine.UI;
using Xunit;

namespace Delta.Tests.P004
{
    /// <summary>The option page's account deletion, the HUD's loudspeaker list, the applause emote's sound and Pike's menu
    /// waiting for the own avatar.</summary>
    public partial class SocialTests
    {
        [Fact]
        public void AccountDeletion_FromTheOptionPage_DeletesTheAccount_WhoseLoginIsThenRefused()
        {
            EnterMainScene("device-leaving");
            // the account's own password: a mail address linked to the device's account, its link opened
            using (var web = new WebClient())
            {
                // Linking a mail address gives the account its own password, and the server's
                // answer carries the validation URL that is opened next.
                var linked = JObject.Parse(System.Text.Encoding.UTF8.GetString(web.UploadValues("http://127.0.0.1:" + Server.HttpPort + "/account/mail_link",
                    new NameValueCollection { { "device_password", "device-leaving" }, { "mail_address", "leaving@mail.example" }, { "password", "secret1" } })));
                web.DownloadString((string)linked["__dat"]["validateUrl"]);
            }
            OpenCommonMenu();
            MainMenu.Instance.GameMenu.OpenMenu(UiColliderMenu.MenuObjectType.Option);
            // Two frames give the option page time to build before its delete handler is called.
            EngineLoop.Tick(2);
            ((MenuOption)MainMenu.Instance.GameMenu.GetMenuObj(UiColliderMenu.MenuObjectType.Option)).OnClickProduct_Delele();
            var popup = PopupManager.Instance.GetPopup<PopupDeleteAccount>();
            EngineLoop.Tick(2);
            var delete = Find<Button>(popup, "DeleteButton");
            // The delete button stays disabled while the password fields are empty.
            Assert.False(delete.interactable);
            Find<InputField>(popup, "PasswordInput1").text = "secret1";
            Find<InputField>(popup, "PasswordInput2").text = "secret1";
            // One tick lets the popup notice the typed passwords and enable the button.
            EngineLoop.Tick();
            Assert.True(delete.interactable);

            popup.OnDelete();
            // the second confirmation's "yes"
            PopupManager.Instance.GetPopup<Common2ButtonPopup>().transform.Find("Button1").GetComponent<UiColliderCallbacker>().ButtonAction_play();
            Assert.True(EngineLoop.TickUntil(() => PopupManager.Instance.GetPopup<PopupCommonOk>() != null, 600), Seen);
            Assert.Equal(ApplicationLanguage.Instance.Localiz.GetUIText("text_ui_custom_del_account_deleted"), Find<Text>(PopupManager.Instance.GetPopup<PopupCommonOk>(), "Body").text);
            Assert.True(ServerSaw("account/delete -> OK"));
            // After deletion, auto login is switched off so the deleted account is not tried
            // again.
            Assert.False(AppConfig.AutoLoginEnabled);

            // the account's next login is refused as a wrong login
            int refused = 0;
            // The success callback sets 1 and the failure callback stores the error code, so the
            // value tells the two apart.
            WebRequestManager.Instance.StartRequest(LoginContainer.URL, WebRequestManager.ReceiveType.Json, LoginContainer.GetRequestData("device-leaving", ""), () => refused = 1, (code, error) => refused = code);
            Assert.True(EngineLoop.TickUntil(() => refused != 0, 600));
            // The test expects the refusal to arrive as error code -32003.
            Assert.Equal(-32003, refused);
        }

        [Fact]
        public void LoudspeakerButton_ListsTheLoudspeakerMics()
        {
            EnterMainScene("device-host");
            OpenCommonMenu();

            MainMenu.Instance.Top.GetColliderButton(HUDTop.HUDTopType.Loudspeaker).onClick.Invoke();
            var list = PopupManager.Instance.GetPopup<PopupLoudspeakerMicrophoneAdded>();
            EngineLoop.Tick(2);

            // the world's three mics, none held: each shows its free row and no release button
            var mics = list.GetComponentsInChildren<NodeLoudspeakerMicrophoneAdded>();
            Assert.Equal(3, mics.Length);
            Assert.All(mics, mic => Assert.Equal(NodeLoudspeakerMicrophoneAdded.FrameType.None, mic.frameType));
            // Each mic's only text sits under a child named "None", which is the row for a mic
            // that no one holds.
            Assert.All(mics, mic => Assert.Equal(new[] { "None" }, mic.GetComponentsInChildren<Text>().Select(t => t.transform.parent.name)));
            Assert.All(mics, mic => Assert.False(mic.transform.Find("Release").gameObject.activeSelf));
        }

        [Fact]
        public void ApplauseEmotesSoundEvent_PlaysTheApplauseWhereTheAvatarStands()
        {
            var me = EnterMainScene("device-clap");
            MakeMainScene(mainMenu: false);
            var avatar = new GameObject("avatar");
            avatar.AddComponent<Animator>();
            avatar.AddComponent<AnimationManager>();
            avatar.transform.position = new Vector3(2, 0, 3);
            // One tick lets the new components start before the event arrives.
            EngineLoop.Tick();

            // the applause clip's event, as the engine calls an animation event on the animator's object
            avatar.SendMessage("PlayEmoteSe", (int)AnimationManager.EmoteSeID.Applause);

            // The sound object is named after the logged-in character's uuid, so each character
            // gets its own applause source.
            var sound = Delta.Avatar.Animation.AnimationEventManager.Instance.transform.Find("ApplauseSe_" + me.characterUuid).GetComponent<AudioSource>();
            Assert.Equal("se_applause", sound.clip?.name);
            Assert.True(sound.isPlaying);
            // The source is moved to the avatar's position, here (2, 0, 3).
            Assert.Equal(avatar.transform.position, sound.transform.position);
        }

        [Fact]
        public void Pike_ClosingTheMenuWhileTheOwnAvatarIsChanged_WaitsForTheAvatarThenCloses()
        {
            // This points the avatar platform hub at the local server, and the finally block
            // clears it.
            System.Environment.SetEnvironmentVariable("AVATAR_PLATFORM_HOST", "http://127.0.0.1:" + Server.HttpPort + "/avatar-platform/hub");
            try
            {
                // in the room, with another user who is told of the avatar the user puts on
                var other = EnterMainScene("device-watching");
                LogIn("device-pike");
                OpenCommonMenu();
                JoinWorld(other);
                Assert.True(EngineLoop.TickUntil(() => NetworkPlayerManager.Instance.SelfAvatar != null, 600));
                MainMenu.Instance.GameMenu.OpenMenu(UiColliderMenu.MenuObjectType.Profile);
                var own = (ProfilePopup)MainMenu.Instance.GameMenu.GetMenuObj(UiColliderMenu.MenuObjectType.Profile);
                // The report button becoming interactable is awaited before the avatar change
                // starts.
                Assert.True(EngineLoop.TickUntil(() => Find<Button>(own, "Buttons/ReportButton").interactable, 600));
                // Pike's ticket flow with the avatar platform (--vroid), its loader as the boot makes it
                AppConfig.projectId = AppConfig.ProjectId.Pike;
                AppConfig.flowType = AppConfig.FlowType.Ticket;
                AppConfig.VRoidEnabled = true;
                Object.Instantiate(Resources.Load("Prefab/VRoid/VRoidLoader"));
                Delta.Network.Thumbnail.ThumbnailManager.Initialize(100, "Texture/Loading_Thumbnail");   // as the main scene starts it
                own.AvatarChange();
                var list = PopupManager.Instance.GetPopup<PopupAvatarListView>();
                // The avatar list is used only after the server has answered the batch request for
                // avatar properties.
                Assert.True(EngineLoop.TickUntil(() => ServerLog.Any(l => l.Contains("optimized_properties/batch -> 200")), 3000), Seen);
                EngineLoop.Tick(2);
                list.VRoidList();
                EngineLoop.Tick(2);
                // Single also checks that exactly one cell carries this name.
                list.GetComponentsInChildren<NodeAvatar>().Single(c => c.name == "avatar of platform user").OnSelectCell();
                // Announcements already sent are counted, so that only a new one counts below.
                int told = AvatarsTold();
                list.Decision();
                EngineLoop.Tick();
                Assert.True(own.isChangingSelfAvatar);

                // the menu's close waits for the avatar: the waiting popup, then both close once the avatar is on
                MainMenu.Instance.GameMenu.Close();
                Assert.True(EngineLoop.TickUntil(() => PopupManager.Instance.GetPopup<WaitingForAvatarLoadingPopup>() != null, 60));
                // While the waiting popup is up, the close request is held and the menu stays
                // open.
                Assert.True(MainMenu.Instance.GameMenu.IsMenuActive());
                Assert.True(EngineLoop.TickUntil(() => PopupManager.Instance.GetPopup<WaitingForAvatarLoadingPopup>() == null, 3000), Seen);
                Assert.False(own.isChangingSelfAvatar);
                Assert.True(EngineLoop.TickUntil(() => !MainMenu.Instance.GameMenu.IsMenuActive(), 300));
                // Once the avatar is on, the other user must be sent at least one more avatar
                // announcement.
                Assert.True(EngineLoop.TickUntil(() => AvatarsTold() > told, 300), Seen);
            }
            finally
            {
                System.Environment.SetEnvironmentVariable("AVATAR_PLATFORM_HOST", null);
                AppConfig.projectId = AppConfig.ProjectId.Delta;
                AppConfig.flowType = AppConfig.FlowType.Basic;
                AppConfig.VRoidEnabled = false;
            }
        }

        /// <summary>How many avatar announcements (AVATAR_BINCODE nearcasts) the other user has been sent.</summary>
        int AvatarsTold()
        {
            // In each message the leading 64-bit field is skipped, and the message counts if the
            // 16-bit value after it is the AVATAR_BINCODE nearcast type.
            return peer.Got(3).Count(r => { var n = new GameServer.FieldReader(r); n.U64(); return n.U16() == (ushort)MunObjSync.NearcastType.AVATAR_BINCODE; });
        }
    }
}
