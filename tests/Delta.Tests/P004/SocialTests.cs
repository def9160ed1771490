using System;
using System.Linq;
using Delta.Avatar;
using Delta.Core.Language;
using Delta.Core.Utility;
using Delta.Network.Container;
using Delta.Network.Master;
using Delta.Network.WebRequest;
using Delta.SaveData;
using Delta.Ui.Common;
using Delta.Ui.GameMenu;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace Delta.Tests.P004
{
    /// <summary>
    /// The main menu and HUD, profiles and the social lists, text chat and the voice chat screens, made from their shipped
    /// prefabs as the main scene makes them, against the GameServer stand-in.
    /// </summary>
    [Collection("Engine")]
    public class SocialTests : ClientTest
    {
        /// <summary>What the main scene has when its menus come up: save data, a camera, the scene object, master tables, a login.</summary>
        LoginInfomation EnterMainScene(string device)
        {
            AppConfig.flowType = AppConfig.FlowType.Basic;
            WebRequestManager.SSLEnabled = false;
            SaveDataManager.Initialize();
            new GameObject("Main Camera").AddComponent<Camera>();
            var scene = new GameObject("MainScene").AddComponent<MainScene>();
            scene.enabled = false;   // the scene's object as the scene gives it; its boot is not run here
            scene.defaultLight = new GameObject("Light");
            var users = UserInfoManager.Instance;
            EngineLoop.Tick(1);
            MasterDataManager.Instance.Init(ApplicationLanguage.Instance.Language);
            bool loaded = false;
            users.StartCoroutine(Then(MasterDataManager.Instance.LoadFromLocal(), () => loaded = true));
            Assert.True(EngineLoop.TickUntil(() => loaded, 600) && !MasterDataManager.Instance.IsFailed);
            ApplicationLanguage.Instance.SetMasterText(Localizer.Type.UI, MasterDataManager.Instance.GetMasterData<LocalizeUITextMaster>());
            return LogIn(device);
        }

        static System.Collections.IEnumerator Then(System.Collections.IEnumerator first, Action then)
        {
            yield return first;
            then();
        }

        /// <summary>Logs the device in and takes the account's profile, as the main scene's login does.</summary>
        LoginInfomation LogIn(string device)
        {
            Post(LoginContainer.URL, LoginContainer.GetRequestData(device, ""));
            MainScene.Instance.CompleteLogin(LoginContainer.GetResponse(WebRequestManager.Instance.JsonText).__dat);
            bool profile = false;
            UserInfoManager.Instance.GetMyProfileData(() => profile = true);
            Assert.True(EngineLoop.TickUntil(() => profile, 600));
            return UserInfoManager.Instance.UserInfo.LoginInfo;
        }

        static JObject Post(string api, BaseRequestData form)
        {
            string text = null;
            WebRequestManager.Instance.StartRequest(api, WebRequestManager.ReceiveType.Json, form, () => text = WebRequestManager.Instance.JsonText);
            Assert.True(EngineLoop.TickUntil(() => text != null, 600), api);
            return (JObject)JObject.Parse(text)["__dat"];
        }

        /// <summary>The common menu as the main scene makes it.</summary>
        static void OpenCommonMenu()
        {
            UnityEngine.Object.Instantiate(Resources.Load("Prefab/Menu/CommonMenu") as GameObject);
            CommonMenu.Instance.Initialize();
            MainMenu.Instance.GameMenu.HeaderObj.ViewUpdate();
            EngineLoop.Tick(3);
        }

        [Fact]
        public void Menu_OpensFromTheHudAndShowsItsPages()
        {
            EnterMainScene("device-one");
            OpenCommonMenu();
            Assert.True(MainMenu.Instance.IsInitialized);
            Assert.False(MainMenu.Instance.GameMenu.IsMenuActive());

            MainMenu.Instance.Top.GetColliderButton(HUDTop.HUDTopType.Open).onClick.Invoke();
            EngineLoop.Tick(3);
            Assert.True(MainMenu.Instance.GameMenu.IsMenuActive());
            var profile = (ProfilePopup)MainMenu.Instance.GameMenu.GetMenuObj(UiColliderMenu.MenuObjectType.Profile);
            Assert.True(profile.gameObject.activeSelf);
            Assert.True(EngineLoop.TickUntil(() => ServerSaw("profile/detail"), 300));

            foreach (var page in new[] { UiColliderMenu.MenuObjectType.Room, UiColliderMenu.MenuObjectType.Option })
            {
                MainMenu.Instance.transform.Find("GameMenu/MenuList/" + page).GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
                Assert.True(EngineLoop.TickUntil(() => MainMenu.Instance.GameMenu.GetMenuObj(page).gameObject.activeSelf, 300), page.ToString());
                Assert.False(profile.gameObject.activeSelf);
            }
        }

        static T Find<T>(Component root, string path) where T : Component { return root.transform.Find(path).GetComponent<T>(); }

        /// <summary>A profile opened as the lists open one (PopupProfileSocialList.OnSelect), once its detail is in.</summary>
        ProfilePopup OpenProfile(string uuid)
        {
            int seen = ServerLog.Count(l => l.Contains("profile/detail"));
            var popup = PopupManager.Instance.OpenPopup<ProfilePopup>("Prefab/Menu/PopUp/Profile_user", false, false);
            popup.Initialize(uuid);
            Assert.True(EngineLoop.TickUntil(() => ServerLog.Count(l => l.Contains("profile/detail")) >= seen + 2, 600));
            EngineLoop.Tick(2);
            return popup;
        }

        static string[] Listed(SocialType type, string uuid)
        {
            string[] names = null;
            SocialManager.RequestList(type, uuid, list => names = list.Select(c => c.name).ToArray());
            Assert.True(EngineLoop.TickUntil(() => names != null, 600));
            return names;
        }

        [Fact]
        public void Profile_EditedByOneIsSeenByTheOther_AndAFriendRequestIsSentListedAndAccepted()
        {
            var b = EnterMainScene("device-b");
            var a = LogIn("device-a");
            OpenCommonMenu();
            MainMenu.Instance.GameMenu.OpenMenu(UiColliderMenu.MenuObjectType.Profile);
            var own = (ProfilePopup)MainMenu.Instance.GameMenu.GetMenuObj(UiColliderMenu.MenuObjectType.Profile);
            Assert.True(EngineLoop.TickUntil(() => ServerSaw("profile/detail"), 600));
            EngineLoop.Tick(2);
            own.ProfileTextEdit();
            var edit = PopupManager.Instance.GetPopup<PopupProfileTextEdit>();
            Find<UnityEngine.UI.InputField>(edit, "Name").text = "Aiko";
            Find<UnityEngine.UI.InputField>(edit, "Profile").text = "likes rooms with a view";
            edit.Decision();
            Assert.True(EngineLoop.TickUntil(() => ServerSaw("profile/edit") && PopupManager.Instance.GetPopup<PopupProfileTextEdit>() == null, 600));

            var ofB = OpenProfile(b.characterUuid);
            Assert.True(Find<Transform>(ofB, "FriendButton/FriendButton0").gameObject.activeSelf);   // no friend yet: request
            ofB.Friend();
            Assert.True(EngineLoop.TickUntil(() => ServerSaw("user_friend/request"), 600));
            Assert.True(EngineLoop.TickUntil(() => Find<Transform>(ofB, "FriendButton/FriendButton2").gameObject.activeSelf, 60));

            LogIn("device-b");
            Assert.Equal(new[] { "Aiko" }, Listed(SocialType.Requested, b.characterUuid));
            var ofA = OpenProfile(a.characterUuid);
            Assert.Equal("Aiko", Find<UnityEngine.UI.Text>(ofA, "UserBaseInfo/Name").text);
            Assert.Equal("likes rooms with a view", Find<UnityEngine.UI.Text>(ofA, "ProfileSentence").text);
            Assert.True(Find<Transform>(ofA, "FriendButton/FriendButton3").gameObject.activeSelf);   // asked: accept
            ofA.Friend();
            Assert.True(EngineLoop.TickUntil(() => ServerSaw("user_friend/accept"), 600));
            Assert.Equal(new[] { "Aiko" }, Listed(SocialType.Friend, b.characterUuid));
            Assert.Empty(Listed(SocialType.Requested, b.characterUuid));
        }

        /// <summary>The account's default room as the one it is in (room/info), with the given users in it.</summary>
        static RoomInfo EnterRoom(params RoomUserinfo[] users)
        {
            UserInfoManager.Instance.UserInfo.SetJoinRoomInfo(UserInfoManager.Instance.UserInfo.DefaultInfo.DefaultRoomInfo, "");
            bool got = false;
            RoomInfoManager.Instance.GetRoomInfoFromAPI(() => got = true);
            Assert.True(EngineLoop.TickUntil(() => got, 600));
            foreach (var user in users) RoomInfoManager.Instance.AddJoinUser(user);
            return RoomInfoManager.Instance.roomInfo;
        }

        [Fact]
        public void VoiceChat_AnInvitationArrivesAsACard_AndAcceptingJoinsTheInvitersChannel()
        {
            var b = EnterMainScene("device-b");
            var a = LogIn("device-a");
            OpenCommonMenu();
            var room = EnterRoom();
            // the inviter's channel, made as SendApply makes it once confirmed
            string channel = a.characterUuid + "-PVC-20260101120000";
            Post("voice/channel/join", VoiceChannelJoinContainer.GetRequestData(VoiceChannelType.Private, (int)room.roomId, channel, JoinVoiceChannelMode.Force, 10));

            LogIn("device-b");
            var inviter = new RoomUserinfo { characterUuid = a.characterUuid, name = "A", isOnline = true };
            EnterRoom(inviter);
            PrivateVoiceChatManager.Instance.RecvPrivateVoiceChatInvite(inviter, new PrivateVoiceChatLogInfo
            {
                id = PrivateVoiceChatLogId.RecvApply, channelId = channel, from_uuid = a.characterUuid, to_uuid = b.characterUuid, name = "A",
            });
            var card = MainMenu.Instance.getReceiveInviteRequestPos.GetComponentInChildren<PrivateVoiceChatInvite>();
            Assert.True(card.gameObject.activeSelf);
            Find<UiColliderButton>(card, "Button").ButtonAction_play();
            var profile = PopupManager.Instance.GetPopup<ProfilePopup>();
            Assert.True(Find<Transform>(profile, "Buttons/AcceptButton").gameObject.activeSelf);
            profile.OnClickAccept();

            Assert.True(EngineLoop.TickUntil(() => PrivateVoiceChatManager.Instance.connectionState == ConnectionState.Connected, 600));
            Assert.Equal(channel, PrivateVoiceChatManager.Instance.channelId);
            var list = Post("voice/channel/list", VoiceChannelListContainer.GetRequestData(VoiceChannelType.Private, (int)room.roomId, channel));
            Assert.Equal(2, (int)list["list"][0]["joinCount"]);
        }
    }
}
