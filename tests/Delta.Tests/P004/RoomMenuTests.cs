/*
 * Drives the room menus through their prefabs. Logins go over HTTP through WebRequestManager, and
 * realtime joins for each user are opened on raw Mrs connections whose incoming records are
 * collected in records. Tests then assert on UI state, on the server log, or on bytes that reached
 * the other user's connection. Error and exception log messages are gathered and added to Seen, so
 * a failed wait shows them. Dispose reverses the static changes the constructor and JoinWorld
 * make: open connections, the IWClient object, static events, the write function, the SSL flag and
 * the log handler.
 */
using System;
using System.IO;
using System.Linq;
using Delta.Avatar;
using Delta.Avatar.Emote;
using Delta.Network.Container;
using Delta.Network.WebRequest;
using Delta.Ui;
using Delta.Ui.Common;
using Delta.Ui.GameMenu;
using Delta.Ui.GameMenu.ShareContent;
using UnityEngine;
using UnityEngine.StandIn;
using UnityEngine.UI;
using Xunit;

namespace Delta.Tests.P004
{
    /// <summary>
    /// The room menus (camera and photos, emotes and poses, content share, tickets and areas, room people, intercom,
    /// booth move, tips and ranking) as their shipped prefabs hold them, against the GameServer stand-in.
    /// </summary>
    [Collection("Engine")]
    public class RoomMenuTests : ClientTest
    {
        /// <summary>
        /// Holds the message and stack of every Error or Exception log entry raised during the
        /// test.
        /// </summary>
        readonly System.Collections.Generic.List<string> errors = new System.Collections.Generic.List<string>();
        /// <summary>
        /// Field initialisers run before the constructor body, so this captures the SSL flag as it
        /// was before the constructor turns it off, and Dispose restores that value.
        /// </summary>
        readonly bool sslBefore = WebRequestManager.SSLEnabled;

        public RoomMenuTests()
        {
            // as AppStarter sets it for the plain-HTTP stand-in
            WebRequestManager.SSLEnabled = false;
            Delta.SaveData.SaveDataManager.Initialize();
            Delta.Network.Thumbnail.ThumbnailManager.Initialize(100, "Texture/Loading_Thumbnail");
            // Dispose removes this handler again; otherwise later tests would keep adding to this
            // instance's list.
            Application.logMessageReceived += OnLog;
        }

        void OnLog(string message, string stack, LogType type)
        {
            // Warnings and plain log messages are ignored; only errors and exceptions are kept.
            if (type == LogType.Exception || type == LogType.Error) errors.Add(message + " " + stack);
        }

        public override void Dispose()
        {
            // Closes every realtime connection JoinWorld opened before the client object and the
            // base class are torn down.
            foreach (var conn in joined) Mrs.mrs_close(conn);
            if (IWClient.InstanceExist) UnityEngine.Object.DestroyImmediate(IWClient.Instance.gameObject);
            IWClient.OnJoinRoom = null;
            Delta.Network.RealTime.MunObjSync.OnNearcast = null;
            // JoinWorld replaces the shared write function with Mrs.mrs_write_record, so the value
            // captured at construction is put back.
            iw.Client.write_func = writeBefore;
            WebRequestManager.SSLEnabled = sslBefore;
            Application.logMessageReceived -= OnLog;
            base.Dispose();
        }

        /// <summary>
        /// Server log lines come first, then the gathered errors, one per line.
        /// </summary>
        protected override string Seen => string.Join("\n", ServerLog.Concat(errors));

        /// <summary>Logs a device in as the main scene does and keeps the login in UserInfoManager.</summary>
        LoginData LogIn(string password)
        {
            LoginData data = null;
            // Gives the user info up to 5 ticks to appear; the result is not asserted.
            EngineLoop.TickUntil(() => UserInfoManager.Instance.UserInfo != null, 5);
            // The callback stores the parsed login both in data and in UserInfoManager, so the
            // login each later request uses is the one from the most recent call to LogIn.
            WebRequestManager.Instance.StartRequest(LoginContainer.URL, WebRequestManager.ReceiveType.Json, LoginContainer.GetRequestData(password, "room-test"), () =>
            {
                data = LoginContainer.GetResponse(WebRequestManager.Instance.JsonText).__dat;
                UserInfoManager.Instance.UserInfo.SetLoginData(new LoginInfomation
                {
                    characterUuid = data.characterUuid, accountToken = data.accountToken, characterId = data.characterId, accessKey = data.accessKey,
                });
            });
            Assert.True(EngineLoop.TickUntil(() => data != null, 500), "login: " + Seen);
            return data;
        }

        /// <summary>A realtime connection of the user's own that joins the world as the client's iw Client does.</summary>
        IntPtr JoinWorld(ulong world, LoginData user)
        {
            var conn = Mrs.mrs_connect(Mrs.MrsConnectionType.MRS_CONNECTION_TYPE_TCP, "127.0.0.1", (ushort)Server.RealtimePort, 3000);
            // mrs_update runs on every tick of the wait, so the connection state is refreshed
            // before each check.
            Assert.True(EngineLoop.TickUntil(() => { Mrs.mrs_update(); return Mrs.mrs_connection_is_connected(conn); }, 600));
            iw.Client.write_func = Mrs.mrs_write_record; // as the load-test client's iw Client sends
            iw.Client.send_join(conn, world, (ulong)user.characterId, user.accessKey, (ushort)Delta.Network.RealTime.MunObjSync.NearcastType.FULL_SYNC_SIZE,
                (ushort)Delta.Network.RealTime.MunObjSync.NearcastType.MAX_);
            // The payload is a native pointer, so its bytes are copied into a managed array; a
            // zero length skips the copy and stores an empty array.
            Mrs.MrsReadRecordCallback read = (c, d, seq, options, type, payload, len) =>
            {
                var bytes = new byte[len];
                if (len > 0) System.Runtime.InteropServices.Marshal.Copy(payload, bytes, 0, (int)len);
                // The lock guards records against the readers in Received, Got and the booth
                // check.
                lock (records) records.Add(new Tuple<IntPtr, byte[]>(c, bytes));
            };
            // Keeping the delegate in a field-held list stops the garbage collector from
            // reclaiming it while native code still holds it as a callback.
            readers.Add(read);
            Mrs.mrs_set_read_record_callback(conn, read);
            // Dispose closes every connection listed here.
            joined.Add(conn);
            return conn;
        }

        readonly System.Collections.Generic.List<IntPtr> joined = new System.Collections.Generic.List<IntPtr>();
        readonly System.Collections.Generic.List<Tuple<IntPtr, byte[]>> records = new System.Collections.Generic.List<Tuple<IntPtr, byte[]>>();
        readonly System.Collections.Generic.List<Mrs.MrsReadRecordCallback> readers = new System.Collections.Generic.List<Mrs.MrsReadRecordCallback>();

        /// <summary>Whether a record the connection read holds the text (as the client writes strings: UTF-8).</summary>
        bool Received(IntPtr conn, string text)
        {
            // Slides the UTF-8 bytes of text over every record read on conn. For a 10-byte record
            // and a 4-byte needle there are 7 start positions, 0 to 6; for a record shorter than
            // the needle, Math.Max turns the negative count into 0, so it simply fails to match
            // instead of making Enumerable.Range throw.
            var needle = System.Text.Encoding.UTF8.GetBytes(text);
            lock (records)
                return records.Any(r => r.Item1 == conn && Enumerable.Range(0, Math.Max(0, r.Item2.Length - needle.Length + 1))
                    .Any(i => needle.Select((b, j) => r.Item2[i + j] == b).All(x => x)));
        }

        /// <summary>
        /// This process's user made as the main scene has it (device, main menu, list of other players, bridge, network
        /// players, realtime client) and joined to its room's world, with its own avatar object.
        /// </summary>
        void JoinAsClient(LoginData a)
        {
            // The room is set in both the user info and the room info before the main scene is
            // made, since the realtime join that follows uses it.
            UserInfoManager.Instance.UserInfo.SetJoinRoomInfo(a.defaultRoom, "");
            RoomInfoManager.Instance.roomInfo = a.defaultRoom;
            MakeMainScene();
            JoinRealtime(a.defaultRoom.roomId, (ulong)a.characterId, a.accessKey);
            Delta.Network.RealTime.NetworkPlayerManager.Instance.CreateVcObj();
            // the device initialises a second after it is made; A's own avatar, the one its login names, loads under its position
            Assert.True(EngineLoop.TickUntil(() => Delta.Device.CameraModeManager.Instance.CurrentCameraModeInstance != null, 600));
            UserInfoManager.Instance.UserInfo.SetOriginalAvatarInfo(a.originalAvatar);
            // The returned task is discarded; the wait below on MoveManager's avatar is what shows
            // the avatar load finished.
            _ = Delta.VtClient.IW_Bridge.Instance.RequestAvatarAsync(IWClient.Instance.PlayerEntityID, a.originalAvatar.binaryCode, a.originalAvatar.binaryVersion, Delta.VtClient.IW_Bridge.CONFIG.PLAYER);
            Assert.True(EngineLoop.TickUntil(() => Delta.Device.MoveManager.Instance.Avatar != null, 600), Seen);
            // the room's members, as the join asks for them
            bool listed = false;
            // The join waits until the member list for the room has been fetched, so tests start
            // with those members known.
            RoomInfoManager.Instance.GetUserInfoFromAPI(() => listed = true, null, true);
            Assert.True(EngineLoop.TickUntil(() => listed, 500), Seen);
        }
        /// <summary>
        /// Captured at construction, before any JoinWorld call replaces the shared write function.
        /// </summary>
        readonly MrsGen.WriteRecordDelegate writeBefore = iw.Client.write_func;

        static T Open<T>(string path) where T : PopupBase
        {
            var popup = PopupManager.Instance.OpenPopup<T>(path, false, false);
            Assert.NotNull(popup);
            // Because the predicate never holds, TickUntil always runs its whole budget, giving
            // the popup two ticks to initialise.
            EngineLoop.TickUntil(() => false, 2);
            return popup;
        }

        /// <summary>
        /// Transform.Find returns null for a missing path, so a wrong path fails here with a
        /// NullReferenceException.
        /// </summary>
        static Text TextAt(Component root, string path) => root.transform.Find(path).GetComponent<Text>();

        [Fact]
        public void Photo_SaveButtonOfThePhotoSavePopup_WritesThePhotoAsPng()
        {
            string pictures = Path.Combine(Data, "Pictures");
            string before = Environment.GetEnvironmentVariable("XDG_PICTURES_DIR");
            // Points the pictures folder at the test's data folder; the finally block restores the
            // old value, and a null old value removes the variable again.
            Environment.SetEnvironmentVariable("XDG_PICTURES_DIR", pictures);
            try
            {
                new GameObject("PhotoSave").AddComponent<Delta.Utility.PhotoSave>();
                var popup = Open<PopupPhotoSave>("Prefab/Menu/PopUp/PhotoSave_Popup");
                // An 8 by 6 image with one red pixel lets the saved file be checked for both size
                // and content.
                var photo = new Texture2D(8, 6);
                photo.SetPixel(1, 1, Color.red);
                photo.Apply();
                popup.SetImage(photo);

                popup.transform.Find("SaveButton").GetComponent<Button>().onClick.Invoke();

                // Returns no files while the folder does not exist yet, so polling cannot throw
                // before the first save.
                string[] Saved() => Directory.Exists(pictures) ? Directory.GetFiles(pictures, "*.png", SearchOption.AllDirectories) : new string[0];
                // A length above zero keeps the test from reading a file that exists but is still
                // empty.
                Assert.True(EngineLoop.TickUntil(() => Saved().Length == 1 && new FileInfo(Saved()[0]).Length > 0, 500), "no photo in " + pictures);
                var back = new Texture2D(1, 1);
                Assert.True(back.LoadImage(File.ReadAllBytes(Saved()[0])));
                Assert.Equal((8, 6), (back.width, back.height));
                // Visits all 48 pixels, with column i % 8 and row i / 8; for example i = 9 gives
                // (1, 1), the pixel set to red.
                Assert.Contains(Enumerable.Range(0, 8 * 6), i => back.GetPixel(i % 8, i / 8) == Color.red);
            }
            finally
            {
                Environment.SetEnvironmentVariable("XDG_PICTURES_DIR", before);
            }
        }

        [Fact]
        public void Photo_ShutterInPhotoMode_ShowsThePreviewAndSavesTheShot()
        {
            string pictures = Path.Combine(Data, "Pictures");
            string before = Environment.GetEnvironmentVariable("XDG_PICTURES_DIR");
            Environment.SetEnvironmentVariable("XDG_PICTURES_DIR", pictures);
            try
            {
                UnityEngine.Object.Instantiate(Resources.Load("Prefab/Device/PlayerDevice"));
                UnityEngine.Object.Instantiate(Resources.Load("Prefab/Menu/_Main/MainMenu"));
                // The menu's camera button needs the device's camera mode to be ready before it is
                // pressed.
                Assert.True(EngineLoop.TickUntil(() => Delta.Device.CameraModeManager.Instance.CurrentCameraModeInstance != null, 600));
                MainMenu.Instance.Bottom.Initialize();
                MainMenu.Instance.Bottom.transform.Find("Camera").GetComponent<Button>().onClick.Invoke();
                EngineLoop.TickUntil(() => false, 2);
                Assert.Equal(Delta.Device.CameraMode.Photo, Delta.Device.CameraModeManager.CurrentCameraMode);

                CameraUIManager.Instance.transform.Find("Shutter").GetComponent<Button>().onClick.Invoke();

                string[] Saved() => Directory.Exists(pictures) ? Directory.GetFiles(pictures, "*.png", SearchOption.AllDirectories) : new string[0];
                // The wait first needs the shutter to write exactly one non-empty PNG.
                Assert.True(EngineLoop.TickUntil(() => Saved().Length == 1 && new FileInfo(Saved()[0]).Length > 0, 500), "no photo in " + pictures + Seen);
                Assert.True(CameraUIManager.Instance.transform.Find("Preview/UI").gameObject.activeSelf);
                var back = new Texture2D(1, 1);
                Assert.True(back.LoadImage(File.ReadAllBytes(Saved()[0])));
                Assert.Equal((1280, 720), (back.width, back.height));
            }
            finally
            {
                Environment.SetEnvironmentVariable("XDG_PICTURES_DIR", before);
            }
        }

        [Fact]
        public void TicketCode_Linked_IsListedAsBought_AndItsAreaOpensInTheAreaDetail()
        {
            LogIn("ticket-device");
            var input = Open<PopupInputTicketCode>("Prefab/Menu/PopUp/InputTicketCodePopup");
            input.input.text = "AB12-CD34";
            LinkTicketCodeContainer.LinkTicketCodeResponse linked = null;
            // Links the code by sending its request directly, with the text the popup's field now
            // holds.
            WebRequestManager.Instance.StartRequest(LinkTicketCodeContainer.URL, WebRequestManager.ReceiveType.Json, LinkTicketCodeContainer.GetRequestData(input.input.text),
                () => linked = LinkTicketCodeContainer.GetResponse(WebRequestManager.Instance.JsonText));
            Assert.True(EngineLoop.TickUntil(() => linked != null, 500), "link: " + Seen);

            var menu = UnityEngine.Object.Instantiate(Resources.Load<GameObject>("Prefab/Menu/MenuObj/Ticket")).GetComponent<MenuTicket>();
            menu.Initialize(false);
            Assert.True(EngineLoop.TickUntil(() => menu.isEndInitTicketList_, 500), "bought: " + Seen);

            // Cells whose data is null are left out, so only the cells filled from the list are
            // counted.
            var tickets = menu.ticketContentInfo.gridScroll.GetComponentsInChildren<NodeTicket>().Where(n => n.data != null).ToArray();
            var ticket = Assert.Single(tickets);
            Assert.Equal(EventTicketType.Bought, ticket.data.eventTicketType);
            Assert.Equal(linked.__dat.eventTicketInfo.name, ticket.data.eventTicketInfo.name);
            Assert.Equal(linked.__dat.eventTicketInfo.name, TextAt(ticket, "roomName").text);

            // The area list is built during this call, as the assert right after it holds without
            // any ticks.
            menu.OnClickNodeTicket(0, ticket.data);
            Assert.True(menu.isEndInitAreaList_);
            var area = Assert.Single(menu.areaContentInfo.gridScroll.GetComponentsInChildren<NodeArea>().Where(n => n.data != null));
            // The area the ticket opens must be the room that linking the code named.
            Assert.Equal(linked.__dat.loginRoomUuid, area.data.eventAreaInfo.roomUuid);

            menu.OnClickNodeArea(0, area.data);
            EngineLoop.TickUntil(() => false, 2);
            Assert.Equal(area.data.eventAreaInfo.name, TextAt(menu.areaDetailIns, "roomName").text);
        }
    
        [Fact]
        public void Ticket_WithoutAStartDate_IsListedWithoutDatesAndCanBeEntered()
        {
            LogIn("ticket-device");
            LinkTicketCodeContainer.LinkTicketCodeResponse linked = null;
            WebRequestManager.Instance.StartRequest(LinkTicketCodeContainer.URL, WebRequestManager.ReceiveType.Json, LinkTicketCodeContainer.GetRequestData("AB12-CD34"),
                () => linked = LinkTicketCodeContainer.GetResponse(WebRequestManager.Instance.JsonText));
            Assert.True(EngineLoop.TickUntil(() => linked != null, 500), "link: " + Seen);
            var menu = UnityEngine.Object.Instantiate(Resources.Load<GameObject>("Prefab/Menu/MenuObj/Ticket")).GetComponent<MenuTicket>();
            menu.Initialize(false);
            Assert.True(EngineLoop.TickUntil(() => menu.isEndInitTicketList_, 500), "bought: " + Seen);

            // the same ticket as the list gives it with no start date
            var data = Assert.Single(menu.ticketContentInfo.gridScroll.GetComponentsInChildren<NodeTicket>().Where(n => n.data != null)).data;
            // The ticket's start date is cleared, and the grid is rebuilt from that changed ticket
            // so its cell is drawn again.
            data.eventTicketInfo.startDate = "";
            menu.ticketContentInfo.gridScroll.Initialize(new System.Collections.Generic.List<NodeTicketGridScrollData> { data }, 0, menu.ticketContentInfo.specifiedType);

            var ticket = Assert.Single(menu.ticketContentInfo.gridScroll.GetComponentsInChildren<NodeTicket>().Where(n => n.data != null));
            Assert.False(ticket.transform.Find("date").gameObject.activeSelf);
            Assert.False(ticket.transform.Find("eventEnd").gameObject.activeSelf);
            // A ticket with no start date can still be entered, so its entry button stays
            // pressable.
            Assert.True(ticket.transform.Find("buttonEntry").GetComponent<Button>().interactable);
        }

        [Fact]
        public void RoomPeople_TheAreaMemberListShowsBothUsersJoinedToTheRoom()
        {
            var b = LogIn("people-b");
            // A logs in last, so the login kept in UserInfoManager is A's.
            var a = LogIn("people-a");
            UserInfoManager.Instance.UserInfo.SetJoinRoomInfo(a.defaultRoom, "");
            JoinWorld(a.defaultRoom.roomId, a);
            JoinWorld(a.defaultRoom.roomId, b);
            // Gives both joins 30 ticks of mrs_update before the member list is opened.
            EngineLoop.TickUntil(() => { Mrs.mrs_update(); return false; }, 30);

            var members = Open<PopupAreaMember>("Prefab/Menu/_Main/AreaMember");
            members.Initialize(ProfilePopup.Mode.Normal);
            var list = members.GetComponentInChildren<RoomUserList>();
            list.UpdateList();

            // The IDs are sorted, so the order in which the list shows the members does not
            // matter.
            string[] Shown() => list.GetComponentsInChildren<ProfileSmallGridScrollCell>().Where(c => c.data != null).Select(c => c.data.uiInfo.uuId).OrderBy(u => u).ToArray();
            Assert.True(EngineLoop.TickUntil(() => Shown().Length == 2, 500), Seen);
            Assert.Equal(new[] { a.characterUuid, b.characterUuid }.OrderBy(u => u), Shown());
        }

        /// <summary>
        /// The fault: only the list's Update took the search field's movement lock off, so closing the member list while
        /// typing in its search left the avatar unable to move.
        /// </summary>
        [Fact]
        public void RoomPeople_ClosedWhileSearching_LeavesTheAvatarFreeToMove()
        {
            LogIn("people-search");
            var members = Open<PopupAreaMember>("Prefab/Menu/_Main/AreaMember");
            members.Initialize(ProfilePopup.Mode.Normal);
            members.transform.Find("RoomUserList/ifMessage").GetComponent<InputField>().ActivateInputField();
            EngineLoop.TickUntil(() => false, 2);
            // While the search field has focus, moving the avatar is turned off.
            Assert.False(Delta.Device.MoveController.Instance.EnableControl);

            members.Close();
            EngineLoop.TickUntil(() => false, 2);
            Assert.True(Delta.Device.MoveController.Instance.EnableControl);
        }
    
        [Fact]
        public void EmotesAndPoses_ComeFromTheDownloadedEmoteMaster_SplitByTheirIdRanges()
        {
            LogIn("emote-device");
            // The masters are downloaded before Initialize reads them.
            DownloadMasters();
            EmoteMasterData.Initialize();

            var emotes = EmoteMasterData.Load(EmoteMasterData.DataType.Emote);
            var poses = EmoteMasterData.Load(EmoteMasterData.DataType.Pose);
            // Assert.Equal on sequences also checks their order, so emotes must come back sorted
            // as listed.
            Assert.Equal(new[] { 1900001, 1900002, 1900006, 1900007, 1900009 }, emotes.Select(e => e.ID));
            Assert.Equal(new[] { "pose_01", "pose_02" }, poses.Select(p => p.AssetBundleName));
            EmoteMasterData.Get(1940002, out var pose);
            // Assert.Same needs the very same string instance, so the pose from Get must be the
            // one Load returned, not an equal copy.
            Assert.Same(poses[1].AssetBundleName, pose.AssetBundleName);
            Assert.True(emotes[1].isOnChair);
            Assert.True(EmoteMasterData.IsContainBundleName("emote_09"));
            // Bundle lookup covers emotes only: an emote's bundle is found and a pose's bundle is
            // not.
            Assert.False(EmoteMasterData.IsContainBundleName("pose_01"));
        }

        [Fact]
        public void EmoteAndPose_PlayedFromTheirMenus_ReachTheOtherUser()
        {
            var b = LogIn("pose-b");
            // A logs in last, so the menus act as A while B only listens on its raw connection.
            var a = LogIn("pose-a");
            DownloadMasters();
            EmoteMasterData.Initialize();
            JoinAsClient(a);
            var peer = JoinWorld(a.defaultRoom.roomId, b);
            StartAssetBundles();
            var menu = MainMenu.Instance;
            menu.Emote.Initialize();
            menu.Pose.Initialize();
            // Looks for the four bytes MrsGen.set_i32 writes for id anywhere in a record read by
            // B; a record of length n has n - 3 start positions.
            bool Got(int id)
            {
                var bytes = new byte[4];
                MrsGen.set_i32(bytes, 0, id);
                lock (records)
                    return records.Any(r => r.Item1 == peer && Enumerable.Range(0, Math.Max(0, r.Item2.Length - 3)).Any(i => bytes.Select((x, j) => r.Item2[i + j] == x).All(y => y)));
            }

            // The emote menu has to have closed after Initialize before Open is called on it.
            Assert.True(EngineLoop.TickUntil(() => !menu.Emote.gameObject.activeSelf, 600), Seen);
            menu.Emote.Open();
            // Single throws unless exactly one cell holds emote_01, and data?. skips cells that
            // hold no data.
            var emote = menu.Emote.GetComponentsInChildren<EmoteScrollCell>().Single(c => c.data?.mMaster.AssetBundleName == "emote_01");
            emote.GetComponent<Button>().onClick.Invoke();
            Assert.True(EngineLoop.TickUntil(() => { Mrs.mrs_update(); return Got(1900001); }, 600), "the emote did not reach B: " + Seen);

            menu.Pose.Open();
            // The pose cells are filled after Open, so the test waits for one to hold data before
            // it picks one.
            Assert.True(EngineLoop.TickUntil(() => menu.Pose.GetComponentsInChildren<PoseScrollCell>().Any(c => c.data != null), 600), Seen);
            var pose = menu.Pose.GetComponentsInChildren<PoseScrollCell>().Single(c => c.data.mMaster.AssetBundleName == "pose_01");
            pose.GetComponent<Button>().onClick.Invoke();
            Assert.True(EngineLoop.TickUntil(() => { Mrs.mrs_update(); return Got(1940001); }, 600), "the pose did not reach B: " + Seen);
        }

        /// <summary>
        /// The rows pin down inclusive bounds: emotes take 1900001 to 1909999, poses include
        /// 1940001 but not 1950000, and All accepts any ID.
        /// </summary>
        [Theory]
        [InlineData(1900000, EmoteMasterData.DataType.Emote, false)]
        [InlineData(1900001, EmoteMasterData.DataType.Emote, true)]
        [InlineData(1909999, EmoteMasterData.DataType.Emote, true)]
        [InlineData(1940001, EmoteMasterData.DataType.Emote, false)]
        [InlineData(1940001, EmoteMasterData.DataType.Pose, true)]
        [InlineData(1950000, EmoteMasterData.DataType.Pose, false)]
        [InlineData(42, EmoteMasterData.DataType.All, true)]
        public void EmoteIds_BelongToTheirTypeByInclusiveRanges(int id, EmoteMasterData.DataType type, bool belongs)
        {
            Assert.Equal(belongs, EmoteMasterData.DataCheck(id, type));
        }
    
        [Fact]
        public void ContentShare_APdfShareReachesTheOtherUser_AndAnUploadedImageOpensInTheSharePopup()
        {
            var b = LogIn("share-b");
            var a = LogIn("share-a");
            JoinAsClient(a);
            var peer = JoinWorld(a.defaultRoom.roomId, b);
            var share = Delta.Ui.GameMenu.ShareContent.ShareContentManager.Instance;
            EngineLoop.Tick();
            share.curWatchGimmickName = "board";

            bool started = false;
            share.SendStartSharePDFContent(a.characterUuid, new PdfContentViewer.PdfParam(null, 0, 2), new PdfContentViewer.ScreenParam(Vector2.zero, 1f),
                new PdfContentViewer.RayPointerParam(Vector2.zero), () => started = true);
            Assert.True(EngineLoop.TickUntil(() => started, 500), Seen);
            // B receiving a record that contains A's UUID shows the share went out over realtime.
            Assert.True(EngineLoop.TickUntil(() => { Mrs.mrs_update(); return Received(peer, a.characterUuid); }, 500), "the share's record did not reach B");
            GimmickContentShareStatusData status = null;
            WebRequestManager.Instance.StartRequest(GimmickContentSharePdfStatusContainer.URL, WebRequestManager.ReceiveType.Json,
                GimmickContentSharePdfStatusContainer.GetRequestData((int)a.defaultRoom.roomId, "board"),
                () => status = GimmickContentSharePdfStatusContainer.GetResponse(WebRequestManager.Instance.JsonText).__dat);
            Assert.True(EngineLoop.TickUntil(() => status != null, 500), Seen);
            // Status 1 and A's UUID, checked together, show the server recorded A as the one
            // sharing on the board gimmick.
            Assert.Equal((1, a.characterUuid), (status.status, status.shareCharacterUuid));

            // an image uploaded to a gimmick, downloaded from its path and shown full in the share popup
            var image = new Texture2D(12, 7);
            GimmickContentUpdateContainer.GimmickContentData uploaded = null;
            WebRequestManager.Instance.StartRequest(GimmickContentUpdateContainer.URL, WebRequestManager.ReceiveType.Json,
                GimmickContentUpdateContainer.GetRequestData("pw", "loc", (int)a.defaultRoom.roomId, 6, "wall", "", null, "", null, 0, "", 0, 0, "", "", "", 1,
                    "wall.png", image.EncodeToPNG(), "10", "", 0, 0, 0),
                () => uploaded = GimmickContentUpdateContainer.GetResponse(WebRequestManager.Instance.JsonText).__dat);
            Assert.True(EngineLoop.TickUntil(() => uploaded != null, 500), Seen);
            byte[] png = null;
            // The image is downloaded again from the path the upload returned, as raw bytes.
            WebRequestManager.Instance.StartRequest("gimmick_content/download/" + uploaded.path, WebRequestManager.ReceiveType.Byte, new WWWForm(),
                () => png = WebRequestManager.Instance.Bytes);
            Assert.True(EngineLoop.TickUntil(() => png != null, 500), Seen);
            var shown = new Texture2D(1, 1);
            // LoadImage succeeding shows the downloaded bytes are a PNG that can be decoded.
            Assert.True(shown.LoadImage(png));
            share.CreateShareContentPopup(new Delta.Ui.GameMenu.ShareContent.ShareContentManager.ContentParam(
                Delta.Ui.GameMenu.ShareContent.ShareContentManager.ContentType.Image, new ImageContentViewer.ImageParam(shown)));
            EngineLoop.TickUntil(() => false, 2);
            var viewer = PopupManager.Instance.GetPopup().GetComponentInChildren<ImageContentViewer>();
            Assert.True(viewer.gameObject.activeInHierarchy);
            var sprite = viewer.transform.Find("screen_").GetComponent<Image>().sprite;
            // The sprite keeps the uploaded image's 12 by 7 size, so the viewer shows the image at
            // full size rather than a scaled copy.
            Assert.Equal((12, 7), (sprite.texture.width, sprite.texture.height));
        }
    
        [Fact]
        public void IntercomCall_ReachesTheRoomsStaff_AndABoothMoveReachesTheOtherUser()
        {
            var b = LogIn("host-b");
            var a = LogIn("guest-a");
            var peer = JoinWorld(a.defaultRoom.roomId, b); // the room's first member: its intercom's staff
            // B's join gets 10 ticks of mrs_update before A joins, so B is already a member when A
            // arrives.
            EngineLoop.TickUntil(() => { Mrs.mrs_update(); return false; }, 10);
            JoinAsClient(a);

            // A, a guest, calls the room's intercom: the calling popup shows and B gets the call
            var intercom = CallIntercomManager.Instance;
            intercom.Initialize();
            // The intercom is ready once its user controller exists and exactly one intercom entry
            // has loaded.
            Assert.True(EngineLoop.TickUntil(() => intercom.normalUserController != null && intercom.intercomData?.Count == 1, 500), Seen);
            Assert.Equal(USER_TYPE.Guest, intercom.userType);
            intercom.PushCallIntercom(0);
            Assert.True(intercom.normalUserController.isPushCallButton);
            Assert.Equal("呼出中です。今しばらくお待ちください。", TextAt(intercom.intercomPopup.popupObj.transform, "BG/Frame/TitleBar/title").text);
            // The name of the first entry, the one called above, is the text searched for in B's
            // records.
            string name = intercom.intercomData[0].intecomName;
            Assert.True(EngineLoop.TickUntil(() => { Mrs.mrs_update(); return Received(peer, name); }, 500), "the call did not reach B");

            // A moves to a booth of the world from the booth window: B sees A arrive there
            var booth = new GameObject("Booths").AddComponent<IwSdk.Component.Mark.IW_BoothTeleport>();
            var spot = new GameObject("BoothSpot");
            spot.transform.position = new Vector3(6, 0, 8);
            booth.targetList_.Add(new IwSdk.Component.Mark.IW_BoothTeleport.TargetData { boothName_ = "booth one", transform_ = spot.transform });
            UserBoothMoveManager.Instance.WorldJoinSetUp();
            MainMenu.Instance.Top.MoveBooth();
            EngineLoop.TickUntil(() => false, 2);
            // Single throws unless exactly one icon is labelled booth one.
            var icon = PopupManager.Instance.GetPopup<MoveBoothWindow>().GetComponentsInChildren<MoveBoothIcon>().Single(i => i.boothText.text == "booth one");
            icon.bottonCool.GetComponent<Button>().onClick.Invoke();
            EngineLoop.TickUntil(() => false, 2);
            // Event1 on the two-button popup carries out the move, as the position check right
            // after it shows.
            PopupManager.Instance.GetPopup<Common2ButtonPopup>().Event1();
            Assert.Equal(new Vector3(6, 0, 8), Delta.Device.MoveManager.Instance.AvatarPosTransform.position);
            // A record needs at least 20 bytes, because ToInt32 at offset 16 reads bytes 16 to 19.
            bool Arrived(byte[] r) => r.Length >= 20 && BitConverter.ToInt32(r, 8) == 60 && BitConverter.ToInt32(r, 16) == 80;
            Assert.True(EngineLoop.TickUntil(() => { Mrs.mrs_update(); lock (records) return records.Any(r => r.Item1 == peer && Arrived(r.Item2)); }, 600),
                "B saw A at no booth");
        }
    
        [Fact]
        public void RankingBoard_ReadsTheRoomsEntries_AndShowsTheUsersOwnPlace()
        {
            var b = LogIn("rank-b");
            var a = LogIn("rank-a");
            JoinAsClient(a);
            // An empty ticket info places the room outside any event.
            UserInfoManager.Instance.eventTicketInfo = new EventTicketInfo(); // a room outside any event
            int room = (int)a.defaultRoom.roomId;
            void Score(LoginData user, int point)
            {
                var form = MissionUpdateContainer.GetRequestData(0, room, "score", "play", 0, point, 0, 0, 0);
                // The reference comparison sends A's scores as the logged-in user, while B's
                // scores carry B's UUID explicitly.
                if (user != a) form.AddField("character_uuid", user.characterUuid); // B's own client
                bool sent = false;
                WebRequestManager.Instance.StartRequest("mission/update", WebRequestManager.ReceiveType.Json, form, () => sent = true);
                Assert.True(EngineLoop.TickUntil(() => sent, 500), Seen);
            }
            Score(b, 70);
            Score(a, 20);
            // A's two entries add up to 50, behind B's 70, which gives the rank 2 and 50 points
            // asserted below.
            Score(a, 30);

            // the world's ranking, registered as the world's load registers its gimmicks
            var world = new GameObject("World");
            var ranking = world.AddComponent<IwSdk.Component.SaveData.IW_SaveRanking>();
            // Fills the component's serialized ranking key and menu title from JSON, much as a
            // loaded world would.
            JsonUtility.FromJsonOverwrite("{\"rankingKey_\":\"score\",\"menuTitle_\":\"High scores\"}", ranking);
            var bridge = Delta.VtClient.IW_Bridge.Instance.BridgeGimmick;
            // The world is registered with the bridge's gimmick handler before the ranking is
            // requested.
            bridge.OnSetupExec(world);
            RankingWindow window = null;
            bridge.RequestRankingGet(ranking, read =>
            {
                window = (RankingWindow)PopupManager.Instance.OpenPopup("Prefab/Menu/Ranking/RankingWindow", false, false);
                RankingUIManager.Instance.Initialize(window, read);
            });
            Assert.True(EngineLoop.TickUntil(() => window != null, 500), Seen);
            Assert.Equal((2, 50), (ranking.SelfRanking.rank_, ranking.SelfRanking.point_));
            Assert.Equal("High scores", window.titleText.text);
            // The user's own row shows the rank, two spaces and the points.
            Assert.Equal("2  50", window.myselfText.text);
            window.closeButton.GetComponent<Button>().onClick.Invoke();
            // Unity's == null also holds for a destroyed object, so this wait ends once the close
            // button has destroyed the window.
            Assert.True(EngineLoop.TickUntil(() => window == null, 100));
        }
    
        [Fact]
        public void Tip_GivenFromTheConfirmPopup_IsCountedForItsTarget_AndItsEffectReachesTheOtherUser()
        {
            var b = LogIn("tip-b");
            var a = LogIn("tip-a");
            DownloadMasters();
            JoinAsClient(a);
            var peer = JoinWorld(a.defaultRoom.roomId, b);
            EngineLoop.TickUntil(() => { Mrs.mrs_update(); return false; }, 10);
            // Clearing the records after B's join leaves only records that arrive after the tip is
            // given.
            lock (records) records.Clear();

            var tip = new GameObject("UseTip").AddComponent<UseTipController>();
            tip.Open(b.characterUuid);
            // The tip is chosen for B, whose UUID was passed to Open, and the two ticks that
            // follow let the confirm popup appear.
            tip.OnSelectUseTip(1001);
            EngineLoop.TickUntil(() => false, 2);
            PopupManager.Instance.GetPopup<Common2ButtonPopup>().Event1();
            // The server log line shows the tip's HTTP request succeeded.
            Assert.True(EngineLoop.TickUntil(() => ServerLog.Any(l => l.StartsWith("http tip/use -> OK")), 500), Seen);
            // B must receive both its own UUID and A's, in the same record or in separate ones.
            Assert.True(EngineLoop.TickUntil(() => { Mrs.mrs_update(); return Received(peer, b.characterUuid) && Received(peer, a.characterUuid); }, 500),
                "the tip's effect did not reach B: " + Seen);
        }
    }
}
