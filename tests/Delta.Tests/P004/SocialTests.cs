/*
 * Builds the client's main scene piece by piece inside the test process, logs accounts in against
 * a local server, and drives menus, profiles, social lists, text chat and voice chat through their
 * handlers. EnterMainScene prepares save data, a camera, the service objects, the scene object and
 * the master tables once per test. LogIn can then switch the client between accounts while their
 * LoginInfomation values are kept for later checks. Post and Ask send requests through
 * WebRequestManager and tick the engine loop until an answer or an error arrives. The second user
 * on the realtime server is a Peer with its own connection, and tests inspect its received records
 * by type. Dispose closes that connection and destroys the root objects it finds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using Delta.Network.RealTime;
using Delta.VtClient;
using mmvv;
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
    public partial class SocialTests : ClientTest
    {
        /// <summary>What the main scene has when its menus come up: save data, a camera, the scene object, master tables, a login.</summary>
        LoginInfomation EnterMainScene(string device)
        {
            // These are static settings, so they are set before any request is made.
            AppConfig.flowType = AppConfig.FlowType.Basic;
            WebRequestManager.SSLEnabled = false;
            SaveDataManager.Initialize();
            new GameObject("Main Camera").AddComponent<Camera>();
            // the voice and image services AppStarter makes
            foreach (var service in new[] { "Prefab/MMVV/MMVVServiceManager", "Prefab/ImageDistribution/ImageDistributionServiceManager" })
                UnityEngine.Object.Instantiate(Resources.Load(service) as GameObject).name = service.Substring(service.LastIndexOf('/') + 1);
            var scene = new GameObject("MainScene").AddComponent<MainScene>();
            scene.enabled = false;   // the scene's object as the scene gives it; its boot is not run here
            scene.defaultLight = new GameObject("Light");
            var users = UserInfoManager.Instance;
            // One tick lets the new components start before the master data is loaded.
            EngineLoop.Tick(1);
            MasterDataManager.Instance.Init(ApplicationLanguage.Instance.Language);
            bool loaded = false;
            // LoadFromLocal is a coroutine with no callback, so Then wraps it to set loaded when
            // it ends. UserInfoManager only hosts the coroutine.
            users.StartCoroutine(Then(MasterDataManager.Instance.LoadFromLocal(), () => loaded = true));
            // The load must both finish within 600 ticks and not report failure.
            Assert.True(EngineLoop.TickUntil(() => loaded, 600) && !MasterDataManager.Instance.IsFailed);
            // The UI texts are set from the loaded table so that localized labels can resolve.
            ApplicationLanguage.Instance.SetMasterText(Localizer.Type.UI, MasterDataManager.Instance.GetMasterData<LocalizeUITextMaster>());
            return LogIn(device);
        }

        /// <summary>
        /// Yielding the inner enumerator makes Unity run it to its end as a nested coroutine before
        /// then() is called.
        /// </summary>
        static System.Collections.IEnumerator Then(System.Collections.IEnumerator first, Action then)
        {
            yield return first;
            then();
        }

        /// <summary>Logs the device in and takes the account's profile, as the main scene's login does.</summary>
        LoginInfomation LogIn(string device)
        {
            Post(LoginContainer.URL, LoginContainer.GetRequestData(device, ""));
            // The login answer is handed to MainScene.CompleteLogin, so the user info's LoginInfo
            // becomes this device's account and replaces the previous one's.
            MainScene.Instance.CompleteLogin(LoginContainer.GetResponse(WebRequestManager.Instance.JsonText).__dat);
            Post("/ticket/guest", TicketGuestContainer.GetRequestData());
            // The guest ticket's event info is stored on UserInfoManager directly.
            UserInfoManager.Instance.eventTicketInfo = TicketGuestContainer.GetResponse(WebRequestManager.Instance.JsonText).__dat.eventTicketInfo;
            bool profile = false;
            // The profile data comes back through a callback, and the wait fails the test if it
            // never arrives.
            UserInfoManager.Instance.GetMyProfileData(() => profile = true);
            Assert.True(EngineLoop.TickUntil(() => profile, 600));
            return UserInfoManager.Instance.UserInfo.LoginInfo;
        }

        static JObject Post(string api, BaseRequestData form)
        {
            string text = null;
            // JsonText is read inside the callback, before a later request can replace it.
            WebRequestManager.Instance.StartRequest(api, WebRequestManager.ReceiveType.Json, form, () => text = WebRequestManager.Instance.JsonText);
            Assert.True(EngineLoop.TickUntil(() => text != null, 600), api);
            // Returns the answer's __dat object. If the callback never runs, the assertion above
            // fails with the api path as its message.
            return (JObject)JObject.Parse(text)["__dat"];
        }

        /// <summary>The common menu as the main scene makes it.</summary>
        static void OpenCommonMenu()
        {
            UnityEngine.Object.Instantiate(Resources.Load("Prefab/Menu/CommonMenu") as GameObject);
            // Initialize is called by hand and the header is refreshed after it, in the same order
            // the scene uses after making the menu.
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

            // The HUD's Open button is pressed through its onClick, the same event that a tap
            // raises.
            MainMenu.Instance.Top.GetColliderButton(HUDTop.HUDTopType.Open).onClick.Invoke();
            EngineLoop.Tick(3);
            Assert.True(MainMenu.Instance.GameMenu.IsMenuActive());
            var profile = (ProfilePopup)MainMenu.Instance.GameMenu.GetMenuObj(UiColliderMenu.MenuObjectType.Profile);
            Assert.True(profile.gameObject.activeSelf);
            // Showing the profile page makes a profile/detail request.
            Assert.True(EngineLoop.TickUntil(() => ServerSaw("profile/detail"), 300));

            foreach (var page in new[] { UiColliderMenu.MenuObjectType.Room, UiColliderMenu.MenuObjectType.Option })
            {
                // Each page's button is found by the enum value's name, so the prefab's child
                // names must match the MenuObjectType values.
                MainMenu.Instance.transform.Find("GameMenu/MenuList/" + page).GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
                Assert.True(EngineLoop.TickUntil(() => MainMenu.Instance.GameMenu.GetMenuObj(page).gameObject.activeSelf, 300), page.ToString());
                // Opening another page hides the profile page.
                Assert.False(profile.gameObject.activeSelf);
            }

            // the HUD's support: a report written and sent
            MainMenu.Instance.Top.OnSupport();
            var report = PopupManager.Instance.GetPopup<ReportTextEdit>();
            Find<UnityEngine.UI.InputField>(report, "Input").text = "the door does not open";
            report.Send();
            // Sending the report and the popup closing are waited on together.
            Assert.True(EngineLoop.TickUntil(() => ServerSaw("kick_report/send") && PopupManager.Instance.GetPopup<ReportTextEdit>() == null, 600));
        }

        /// <summary>
        /// transform.Find returns null for a missing path, so a wrong path throws
        /// NullReferenceException here.
        /// </summary>
        static T Find<T>(Component root, string path) where T : Component { return root.transform.Find(path).GetComponent<T>(); }

        /// <summary>A profile opened as the lists open one (PopupProfileSocialList.OnSelect), or animated as the chat log's
        /// row does (UiRTLogNode.OnClickUserProfile), once its detail is in.</summary>
        ProfilePopup OpenProfile(string uuid, bool animated = false)
        {
            // A profile opened this way makes two profile/detail requests. The count taken first
            // lets the wait see both new ones.
            int seen = ServerLog.Count(l => l.Contains("profile/detail"));
            var popup = PopupManager.Instance.OpenPopup<ProfilePopup>("Prefab/Menu/PopUp/Profile_user", animated, animated);
            popup.Initialize(uuid);
            Assert.True(EngineLoop.TickUntil(() => ServerLog.Count(l => l.Contains("profile/detail")) >= seen + 2, 600));
            // Two ticks after the answers let the popup show them before tests read its fields.
            EngineLoop.Tick(2);
            return popup;
        }

        static string[] Listed(SocialType type, string uuid, bool names = true)
        {
            string[] listed = null;
            // The names flag picks display names or uuids from each entry. listed stays null until
            // the callback runs, so an empty list still ends the wait.
            SocialManager.RequestList(type, uuid, list => listed = list.Select(c => names ? c.name : c.characterUuid).ToArray());
            Assert.True(EngineLoop.TickUntil(() => listed != null, 600));
            return listed;
        }

        /// <summary>The answer to a request, or the error code it fails with.</summary>
        static (JObject dat, int error) Ask(string api, params string[] fields)
        {
            var form = new BaseRequestData();
            // The fields are name and value pairs. The i + 1 bound skips an odd last name, so with
            // three fields only i = 0 is added.
            for (int i = 0; i + 1 < fields.Length; i += 2) form.AddField(fields[i], fields[i + 1]);
            JObject dat = null;
            int error = 0;
            WebRequestManager.Instance.StartRequest(api, WebRequestManager.ReceiveType.Json, form,
                () => dat = (JObject)JObject.Parse(WebRequestManager.Instance.JsonText)["__dat"], (code, container) => { error = code; WebRequestManager.Instance.FailedNextRequest(); });
            Assert.True(EngineLoop.TickUntil(() => dat != null || error != 0, 600), api);
            return (dat, error);
        }

        [Fact]
        public void SocialAnswers_FriendRequestsBlocksAndNameCardsFollowTheirRules()
        {
            var b = EnterMainScene("device-b");
            // B is logged in first so that its account exists, and A then becomes the client's
            // user for the following requests.
            var a = LogIn("device-a");
            // accepting what was never asked is refused; a request to one who asked already makes friends
            Assert.NotEqual(0, Ask("user_friend/accept", "target_character_uuid", b.characterUuid).error);
            Ask("user_friend/request", "target_character_uuid", b.characterUuid);
            // After A's request, A sees B's friendStatus as 1 while B sees A's as 2, so the status
            // depends on which side asked.
            Assert.Equal(1, (int)Ask("profile/detail", "target_character_uuid", b.characterUuid).dat["character"]["friendStatus"]);
            LogIn("device-b");
            Assert.Equal(2, (int)Ask("profile/detail", "target_character_uuid", a.characterUuid).dat["character"]["friendStatus"]);
            // B's request back turns the pending request into a friendship, and each side then
            // lists the other.
            Ask("user_friend/request", "target_character_uuid", a.characterUuid);
            Assert.Equal(new[] { a.characterUuid }, Listed(SocialType.Friend, b.characterUuid, false));
            Assert.Equal(new[] { b.characterUuid }, Listed(SocialType.Friend, a.characterUuid, false));

            // a name card: none yet, then written; another sees it only once the cards are traded
            Assert.Equal(-20013, Ask("/profile/exchange/detail", "character_uuid", b.characterUuid).error);
            // The client is still logged in as B, who writes the card.
            Ask("/profile/business_info/edit", "first_name", "Bea", "last_name", "Ito", "company", "Kite Works");
            Assert.Contains("Kite Works", (string)Ask("/profile/exchange/detail", "character_uuid", b.characterUuid).dat["exchangeInfo"]);
            LogIn("device-a");
            // A sees an empty company until the cards are traded.
            Assert.Equal("", (string)Ask("profile/detail", "target_character_uuid", b.characterUuid).dat["company"]);
            Assert.NotEqual(0, Ask("/profile/exchange", "target_character_uuid", b.characterUuid).error);   // A has no card to give
            LogIn("device-b");
            Ask("/profile/exchange", "target_character_uuid", a.characterUuid);
            LogIn("device-a");
            Assert.Equal("Kite Works", (string)Ask("profile/detail", "target_character_uuid", b.characterUuid).dat["company"]);

            // a block shows in the profile and the block list, and goes again
            Ask("user_block/add", "target_character_uuid", b.characterUuid);
            Assert.True((bool)Ask("profile/detail", "target_character_uuid", b.characterUuid).dat["character"]["isBlocked"]);
            Assert.Equal(new[] { b.characterUuid }, Listed(SocialType.Blocked, a.characterUuid, false));
            Ask("user_block/delete", "target_character_uuid", b.characterUuid);
            Assert.Empty(Listed(SocialType.Blocked, a.characterUuid, false));
        }

        [Fact]
        public void Profile_EditedByOneIsSeenByTheOther_AndAFriendRequestIsSentListedAndAccepted()
        {
            var b = EnterMainScene("device-b");
            var a = LogIn("device-a");
            OpenCommonMenu();
            MainMenu.Instance.GameMenu.OpenMenu(UiColliderMenu.MenuObjectType.Profile);
            var own = (ProfilePopup)MainMenu.Instance.GameMenu.GetMenuObj(UiColliderMenu.MenuObjectType.Profile);
            // the page's buttons are live once its detail is in
            Assert.True(EngineLoop.TickUntil(() => Find<UnityEngine.UI.Button>(own, "Buttons/ReportButton").interactable, 600));
            own.ProfileTextEdit();
            var edit = PopupManager.Instance.GetPopup<PopupProfileTextEdit>();
            Find<UnityEngine.UI.InputField>(edit, "Name").text = "Aiko";
            Find<UnityEngine.UI.InputField>(edit, "Profile").text = "likes rooms with a view";
            // Decision sends profile/edit, and the wait also requires the edit popup to have
            // closed.
            edit.Decision();
            Assert.True(EngineLoop.TickUntil(() => ServerSaw("profile/edit") && PopupManager.Instance.GetPopup<PopupProfileTextEdit>() == null, 600));

            var ofB = OpenProfile(b.characterUuid);
            // its preview takes B's own avatar, the one B's login names (not A's default-avatar slots)
            Assert.True(EngineLoop.TickUntil(() => ofB.previewAvatarControl.OriginalAvatarInfo?.binaryCode == "original-" + b.characterId, 600), Seen);
            Assert.True(Find<Transform>(ofB, "FriendButton/FriendButton0").gameObject.activeSelf);   // no friend yet: request
            ofB.Friend();
            Assert.True(EngineLoop.TickUntil(() => ServerSaw("user_friend/request"), 600));
            // After the request the shown button changes from FriendButton0 to FriendButton2, and
            // only 60 ticks are allowed for the view to change.
            Assert.True(EngineLoop.TickUntil(() => Find<Transform>(ofB, "FriendButton/FriendButton2").gameObject.activeSelf, 60));

            // B: its own page's requests list shows A
            LogIn("device-b");
            // own still refers to the menu's profile page, which is opened again now for B.
            MainMenu.Instance.GameMenu.OpenMenu(UiColliderMenu.MenuObjectType.Profile);
            Assert.True(EngineLoop.TickUntil(() => Find<UnityEngine.UI.Button>(own, "Buttons/ReportButton").interactable, 600));
            own.Friend();
            var requests = PopupManager.Instance.GetPopup<PopupProfileSocialList>();
            // The requests list fills asynchronously, and exactly one NodeProfileSmall row means
            // that only A has asked.
            Assert.True(EngineLoop.TickUntil(() => requests.transform.Find("Grid/Content").GetComponentsInChildren<NodeProfileSmall>().Length == 1, 600));
            Assert.Equal("Aiko", Find<UnityEngine.UI.Text>(requests.transform.Find("Grid/Content").GetComponentInChildren<NodeProfileSmall>(), "Name").text);
            requests.Close();
            var ofA = OpenProfile(a.characterUuid);
            Assert.Equal("Aiko", Find<UnityEngine.UI.Text>(ofA, "UserBaseInfo/Name").text);
            Assert.Equal("likes rooms with a view", Find<UnityEngine.UI.Text>(ofA, "ProfileSentence").text);
            Assert.True(Find<Transform>(ofA, "FriendButton/FriendButton3").gameObject.activeSelf);   // asked: accept
            ofA.Friend();
            Assert.True(EngineLoop.TickUntil(() => ServerSaw("user_friend/accept"), 600));
            // After accepting, B's friend list holds A under its new name and no request is left.
            Assert.Equal(new[] { "Aiko" }, Listed(SocialType.Friend, b.characterUuid));
            Assert.Empty(Listed(SocialType.Requested, b.characterUuid));
        }

        /// <summary>The account's default room as the one it is in (room/info), with the given users in it.</summary>
        static RoomInfo EnterRoom(params RoomUserinfo[] users)
        {
            // The default room is set as the joined room before room/info is fetched for it.
            UserInfoManager.Instance.UserInfo.SetJoinRoomInfo(UserInfoManager.Instance.UserInfo.DefaultInfo.DefaultRoomInfo, "");
            bool got = false;
            RoomInfoManager.Instance.GetRoomInfoFromAPI(() => got = true);
            Assert.True(EngineLoop.TickUntil(() => got, 600));
            // AddJoinUser runs once per given user. With none, the room keeps what room/info gave.
            foreach (var user in users) RoomInfoManager.Instance.AddJoinUser(user);
            return RoomInfoManager.Instance.roomInfo;
        }

        [Fact]
        public void VoiceChat_AnInvitationArrivesAsACardAndIsAccepted_AndOneIsSentThroughTheConfirmPopup()
        {
            AppConfig.VoiceChatEnabled = true;   // as the start's --voice-chat sets it, the voice server the stand-in
            // Dispose clears this variable again.
            Environment.SetEnvironmentVariable("DELTA_VOICE_SERVER", "127.0.0.1");
            var b = EnterMainScene("device-b");
            var a = LogIn("device-a");
            OpenCommonMenu();
            JoinWorld(b);
            var room = EnterRoom();
            // the voice service logged in to the room, its servers the stand-in's, as the room join has it
            Assert.True(MMVVServiceManager.Instance.Login(a.characterUuid, room.roomUuid));
            foreach (MMVVServiceManager.ConnectionType type in Enum.GetValues(typeof(MMVVServiceManager.ConnectionType)))
                MMVVServiceManager.Instance.SetServerInfos(type, new[,] { { new ServerInfo("null", (ushort)Server.VoicePorts[0], Mrs3.MrsConnectionType.TCP) } });

            // B says who it is, as its avatar object does, and is then in A's list of the room's users
            var info = new byte[258];
            MrsGen.set_str(info, 0, b.characterUuid, 64);
            MrsGen.set_str(info, 64, "Bea", 64);
            MrsGen.set_str(info, 128, "", 64);
            MrsGen.set_i64(info, 192, b.characterId);
            // The record is nearcast from B's entity, and A's client then ties B's uuid to that
            // entity's sync object.
            iw.Client.send_entity_nearcast(peer.Conn, peer.EntityId, (ushort)MunObjSync.NearcastType.CHARACTER_INFO, 0, 0, info);
            Assert.True(EngineLoop.TickUntil(() => NetworkPlayerManager.Instance.GetSyncObject(peer.EntityId)?.CharacterID == b.characterUuid, 600));
            bool listed = false;
            // The API user list is fetched so that RoomInfoManager gets B's entry, and both the
            // callback and that entry are waited on.
            RoomInfoManager.Instance.GetUserInfoFromAPI(() => listed = true, null, true);
            Assert.True(EngineLoop.TickUntil(() => listed && RoomInfoManager.Instance.GetRoomUserinfo(b.characterUuid) != null, 600));

            // B's client makes its channel and invites A (the record its RpcSend_PrivateVoiceChat_Apply writes)
            string channel = b.characterUuid + "-PVC-20260101120000";
            var join = VoiceChannelJoinContainer.GetRequestData(VoiceChannelType.Private, (int)room.roomId, channel, JoinVoiceChannelMode.Force, 10);
            join.AddField("character_uuid", b.characterUuid);
            // B joins the channel through the server first, so the join count checked later
            // includes B.
            Post("voice/channel/join", join);
            // The 330-byte record holds B's uuid at offset 2, A's uuid at 66 and the channel at
            // 130, and it is unicast to A's character id.
            var apply = new byte[330];
            MrsGen.set_str(apply, 2, b.characterUuid, 64);
            MrsGen.set_str(apply, 66, a.characterUuid, 64);
            MrsGen.set_str(apply, 130, channel, 200);
            iw.Client.send_user_unicast(peer.Conn, (ulong)a.characterId, (ushort)MunObjSync.NearcastType.PRIVATEVOICECHAT_APPLY, apply);

            // A: the invitation's card, the inviter's profile from it, accepted
            PrivateVoiceChatInvite card = null;
            // The card is looked up under the menu's invite position on each tick and assigned
            // inside the wait, so the loop ends with card set.
            Assert.True(EngineLoop.TickUntil(() => (card = MainMenu.Instance.getReceiveInviteRequestPos.GetComponentInChildren<PrivateVoiceChatInvite>()) != null, 600));
            Find<UiColliderButton>(card, "Button").ButtonAction_play();
            var profile = PopupManager.Instance.GetPopup<ProfilePopup>();
            Assert.True(Find<Transform>(profile, "Buttons/AcceptButton").gameObject.activeSelf);
            profile.OnClickAccept();
            // Accepting connects A to B's channel, and the wait ends when connectionState reaches
            // Connected.
            Assert.True(EngineLoop.TickUntil(() => PrivateVoiceChatManager.Instance.connectionState == ConnectionState.Connected, 600));
            Assert.Equal(channel, PrivateVoiceChatManager.Instance.channelId);
            var list = Post("voice/channel/list", VoiceChannelListContainer.GetRequestData(VoiceChannelType.Private, (int)room.roomId, channel));
            // A joinCount of 2 counts B's server-side join and A's join.
            Assert.Equal(2, (int)list["list"][0]["joinCount"]);

            // A invites B into the channel through the confirm popup; B's client gets the invitation
            PrivateVoiceChatManager.Instance.SendApply(b.characterUuid);
            // Button1 of the confirm popup is pressed to confirm the invitation.
            Find<UnityEngine.UI.Button>(PopupManager.Instance.GetPopup<Common2ButtonPopup>(), "Button1").onClick.Invoke();
            // Each record of type 12 that the peer received is read as two u64 values, a u16 type
            // and a byte payload. It counts only if its type, the target uuid at 66 and the
            // channel at 130 all match.
            Assert.True(EngineLoop.TickUntil(() => peer.Got(12).Select(r => new GameServer.FieldReader(r)).Any(r =>
            {
                r.U64(); r.U64();
                if (r.U16() != (ushort)MunObjSync.NearcastType.PRIVATEVOICECHAT_APPLY) return false;
                string to = "", id = "";
                var data = r.Bytes();
                MrsGen.get_str(data, 66, ref to, 64);
                MrsGen.get_str(data, 130, ref id, 200);
                return to == b.characterUuid && id == channel;
            }), 600));
        }

        /// <summary>The other user: a logged-in account on a realtime connection of its own (the client's realtime part is one per process).</summary>
        sealed class Peer
        {
            public IntPtr Conn;
            public ulong EntityId;
            public readonly List<KeyValuePair<ushort, byte[]>> Records = new List<KeyValuePair<ushort, byte[]>>();
            /// <summary>
            /// The delegate is kept in a field so that it is not garbage collected while the native
            /// library can still call it.
            /// </summary>
            Mrs.MrsReadRecordCallback read;

            public Peer(int port, ulong world, LoginInfomation login)
            {
                Conn = Mrs.mrs_connect(Mrs.MrsConnectionType.MRS_CONNECTION_TYPE_TCP, "127.0.0.1", (ushort)port, 3000);
                read = (c, d, seq, options, type, payload, len) =>
                {
                    var bytes = new byte[len];
                    // The payload is copied into a managed array at once, and a zero-length record
                    // is stored as an empty array.
                    if (len > 0) Marshal.Copy(payload, bytes, 0, (int)len);
                    // Records is locked here and in Got, because the callback and the test's reads
                    // can overlap.
                    lock (Records) Records.Add(new KeyValuePair<ushort, byte[]>(type, bytes));
                };
                Mrs.mrs_set_read_record_callback(Conn, read);
                Assert.True(EngineLoop.TickUntil(() => Mrs.mrs_connection_is_connected(Conn), 600));
                // The join names the world, the user's character id and access key, then two
                // nearcast type bounds taken from MunObjSync.
                iw.Client.send_join(Conn, world, (ulong)login.characterId, login.accessKey, (ushort)MunObjSync.NearcastType.FULL_SYNC_SIZE, (ushort)MunObjSync.NearcastType.MAX_);
                // The first record of type 2 is taken as the join's answer: a status read as I32
                // that must be 0, then the entity id that later sends use.
                Assert.True(EngineLoop.TickUntil(() => Got(2).Any(), 600));
                var result = new GameServer.FieldReader(Got(2)[0]);
                Assert.Equal(0, result.I32());
                EntityId = result.U64();
            }

            /// <summary>
            /// Got returns a filtered copy, so callers can enumerate it while more records arrive.
            /// </summary>
            public List<byte[]> Got(ushort type) { lock (Records) return Records.Where(r => r.Key == type).Select(r => r.Value).ToList(); }
        }

        Peer peer;

        public override void Dispose()
        {
            // The engine is destroyed only if a test turned voice chat on.
            if (peer != null) Mrs.mrs_close(peer.Conn);
            if (AppConfig.VoiceChatEnabled) MMVVEngineManager.Instance.Destroy();
            AppConfig.VoiceChatEnabled = false;
            Environment.SetEnvironmentVariable("DELTA_VOICE_SERVER", null);
            // FindObjectsOfType returns only active objects. Destroying a root also destroys its
            // children, so entries later in the array can already compare as null, hence the
            // check.
            foreach (var go in UnityEngine.Object.FindObjectsOfType<GameObject>())
                if (go != null && go.transform.parent == null) UnityEngine.Object.DestroyImmediate(go);
            // The static callbacks are cleared so that the next test's events do not reach this
            // test's handlers.
            IWClient.OnJoinRoom = null;
            MunObjSync.OnNearcast = null;
            base.Dispose();
        }

        /// <summary>The logged-in user joins its default room's world as the main scene's room join has it (device, other-player list,
        /// bridge, network players, realtime client, own avatar object); the other user joins on a connection of its own.</summary>
        void JoinWorld(LoginInfomation other)
        {
            var login = UserInfoManager.Instance.UserInfo.LoginInfo;
            // The world number is the default room's id.
            ulong world = UserInfoManager.Instance.UserInfo.DefaultInfo.DefaultRoomInfo.roomId;
            Delta.Network.Thumbnail.ThumbnailManager.Initialize(100, "Texture/Loading_Thumbnail");
            MakeMainScene(mainMenu: false);
            JoinRealtime(world, (ulong)login.characterId, login.accessKey);
            NetworkPlayerManager.Instance.CreateVcObj();
            // The peer is kept in the field so that Dispose closes its connection.
            peer = new Peer(Server.RealtimePort, world, other);
        }

        [Fact]
        public void TextChat_ALineFromEachReachesTheOther_ThroughTheRealtimeStandIn()
        {
            var b = EnterMainScene("device-b");
            var a = LogIn("device-a");
            OpenCommonMenu();
            JoinWorld(b);
            // SelfAvatar appearing shows that the client's own avatar object exists after the
            // join.
            Assert.True(EngineLoop.TickUntil(() => NetworkPlayerManager.Instance.SelfAvatar != null, 600));

            // A writes in the HUD's text chat and sends
            MainMenu.Instance.Bottom.OnSelectTextChatInput();
            var input = MainMenu.Instance.Bottom.GetComponentInChildren<NodeTextChatInput>();
            Assert.True(input.gameObject.activeSelf);
            Find<UnityEngine.UI.InputField>(input, "Message").text = "hello B";
            Find<UiColliderBase>(input, "Send").ButtonAction_play();
            // Type 36 records received by the peer are decoded as UTF-8 and searched for the sent
            // text.
            Assert.True(EngineLoop.TickUntil(() => peer.Got(36).Any(r => System.Text.Encoding.UTF8.GetString(r).Contains("hello B")), 600));

            // B's line, written as the client writes one, reaches A's room log
            var line = JsonUtility.ToJson(new IWClient.TextChatMessage("m1", "hi A", "", b.characterUuid, "", "Bea", false, false));
            // The channel number is added as a field to the JSON, as the client does before
            // sending.
            WordChecker.AddFieldString(ref line, ((int)ClientReceiver.ChannelType.C_WORLD).ToString());
            iw.Client.send_text_chat(peer.Conn, (byte)ClientReceiver.ChannelType.C_WORLD, System.Text.Encoding.UTF8.GetBytes(line), 0);
            // Only the newest room log entry is compared, so earlier lines cannot satisfy the
            // wait, and the count check guards the index.
            Assert.True(EngineLoop.TickUntil(() => RTLogManager.Instance.GetRTLogCount(RTLogType.Room) > 0
                && RTLogManager.Instance.GetRTLogData(RTLogType.Room, RTLogManager.Instance.GetRTLogCount(RTLogType.Room) - 1).msg == "hi A", 600));
            Assert.Equal("Bea", RTLogManager.Instance.GetRTLogData(RTLogType.Room, RTLogManager.Instance.GetRTLogCount(RTLogType.Room) - 1).GetAccountName());
        }
    }
}
