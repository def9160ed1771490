/*
 * These tests run the client's voice and image-distribution managers against a local server's
 * voice ports and HTTP API. One user is the client itself, booted from its prefabs into the
 * process-wide singletons. The other user is a separate MMVVEngineManager joined to the same
 * channel. The constructor turns voice chat on, turns SSL off and points the voice server at
 * loopback, and Dispose undoes all three. Each test builds its state through Boot,
 * BootImageDistribution, Other and CameraCast, then polls with EngineLoop.TickUntil under tick
 * limits. Media content is checked through known pixel colours, decoded packets or tone zero
 * crossings.
 */
using System;
using System.Linq;
using Delta.Avatar;
using Delta.Core.Utility;
using Delta.Network.Container;
using Delta.Network.WebRequest;
using Delta.Ui.GameMenu.VoiceChat;
using ImageDistribution;
using mmvv;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace Delta.Tests.P004
{
    /// <summary>
    /// Voice, webcam, camera share and desktop share between two users through the client's own classes (the boot's
    /// MMVVServiceManager and ImageDistributionServiceManager prefabs), against the GameServer stand-in's voice ports.
    /// One process holds one client's managers: the other user is a second voice engine of its own.
    /// </summary>
    [Collection("Engine")]
    public class MediaTests : ClientTest
    {
        /// <summary>
        /// Captured before the constructor overwrites these statics, so Dispose restores whatever
        /// the previous test left rather than a fixed default.
        /// </summary>
        readonly bool savedVoice = AppConfig.VoiceChatEnabled, savedSsl = WebRequestManager.SSLEnabled;

        public MediaTests()
        {
            AppConfig.VoiceChatEnabled = true;
            WebRequestManager.SSLEnabled = false;   // as AppStarter sets it for the plain-HTTP stand-in
            // Cleared again in Dispose, so the loopback address does not carry into other tests of
            // the Engine collection.
            Environment.SetEnvironmentVariable("DELTA_VOICE_SERVER", "127.0.0.1");
        }

        public override void Dispose()
        {
            // The image distribution manager exists only in tests that called
            // BootImageDistribution, hence the null check, while the engine manager is destroyed
            // in every case; both go before the settings are restored and before the base cleanup.
            if (ImageDistributionManager.getInstance != null) ImageDistributionManager.Instance.Destroy();
            MMVVEngineManager.Instance.Destroy();
            AppConfig.VoiceChatEnabled = savedVoice;
            WebRequestManager.SSLEnabled = savedSsl;
            Environment.SetEnvironmentVariable("DELTA_VOICE_SERVER", null);
            base.Dispose();
        }

        /// <summary>
        /// A one-by-one grid holding a single TCP server on the first voice port. It is rebuilt on
        /// every read, so no two callers share one array.
        /// </summary>
        ServerInfo[,] VoiceServer => new[,] { { new ServerInfo("null", (ushort)Server.VoicePorts[0], Mrs3.MrsConnectionType.TCP) } };

        // The service manager as the boot makes it, logged in as uuid with its voice servers pointed at the stand-in.
        MMVVServiceManager Boot(string uuid)
        {
            // One tick after instantiation lets the prefab run its start-up before its component
            // is fetched and logged in.
            var go = UnityEngine.Object.Instantiate(Resources.Load("Prefab/MMVV/MMVVServiceManager") as GameObject);
            EngineLoop.Tick();
            var service = go.GetComponent<MMVVServiceManager>();
            // Every boot logs into "room-1", the same room Other logs its engine into.
            Assert.True(service.Login(uuid, "room-1"));
            Delta.Sound.SoundDeviceChangeManager.Instance.WorldJoinSetup();   // as joining a world picks the microphone
            // Each connection type gets the same grid, so whichever channel a test opens goes to
            // the local voice port.
            foreach (MMVVServiceManager.ConnectionType type in Enum.GetValues(typeof(MMVVServiceManager.ConnectionType)))
                service.SetServerInfos(type, VoiceServer);
            return service;
        }

        // The other user: an engine of its own in the same room.
        MMVVEngine Other(string uuid, string type, string roomId, MMVVEngine.CastMode castMode, bool transmission, MMVVEngine.UseMode useMode = MMVVEngine.UseMode.Sound)
        {
            // A new manager rather than the singleton, so this engine acts as a second client
            // inside the same process.
            var manager = new MMVVEngineManager { serverIp = "127.0.0.1" };
            manager.Login(uuid, "room-1");
            bool joined = false;
            var prop = new MMVVEngineManager.ConnectProperties { serverInfos = VoiceServer, castMode = castMode, useMode = useMode, skipNearcastDistanceCheck = true };
            // Only the join callback is used. The test fails if it has not fired within 600 ticks.
            manager.Connect(type, null, roomId, transmission, prop, () => joined = true, null, null);
            Assert.True(EngineLoop.TickUntil(() => joined, 600));
            // Looked up with the same type and null alias passed to Connect.
            return manager.GetMMVVEngine(type, null);
        }

        // The image distribution manager as the boot makes it, with the event's camera settings read as the main scene reads them.
        ImageDistributionServiceManager BootImageDistribution()
        {
            var go = UnityEngine.Object.Instantiate(Resources.Load("Prefab/ImageDistribution/ImageDistributionServiceManager") as GameObject);
            EngineLoop.Tick();
            EventTicketInfo ticket = null;
            // The callback reads the response text from the shared WebRequestManager instance and
            // sets ticket, which ends the wait below.
            WebRequestManager.Instance.StartRequest(TicketGuestContainer.URL, WebRequestManager.ReceiveType.Json, TicketGuestContainer.GetRequestData(),
                () => ticket = TicketGuestContainer.GetResponse(WebRequestManager.Instance.JsonText).__dat.eventTicketInfo);
            Assert.True(EngineLoop.TickUntil(() => ticket != null, 500));
            // Set before WorldJoinSetUp, which is the step that reads the event's camera settings.
            UserInfoManager.Instance.eventTicketInfo = ticket;
            var service = go.GetComponent<ImageDistributionServiceManager>();
            service.WorldJoinSetUp();
            return service;
        }

        // A voice chat user as the room's sync reports one (a loudspeaker's camera shows in the wipe list).
        static void VoiceChatUser(string uuid, bool self)
        {
            // The 32 by 24 resolution matches the picture that CameraCast feeds to the camera.
            var info = new VoiceChatInfo { isSelfPlayer = self, voiceChatMode = UserInfoManager.VoiceChatMode.Loudspeaker, camResolutionWidth = 32, camResolutionHeight = 24 };
            info.userBaseInfoDisplayController.uuid = uuid;
            VoiceChatInfoManager.Instance.AddVoiceChatInfo(uuid, info);
        }

        // What a camera device sees: a colour per column.
        static Color32[] Picture(int width, int height)
        {
            var pixels = new Color32[width * height];
            // Red is the column times eight and never wraps, since column 31 gives 248. For
            // example, column 10 gives red 80, which is why the tests expect Color32(80, 200, 40,
            // 255) at x = 10.
            for (int i = 0; i < pixels.Length; i++) pixels[i] = new Color32((byte)(i % width * 8), 200, 40, 255);
            return pixels;
        }

        /// <summary>
        /// A, booted as the client, connects its chat camera for a private world. B then casts its
        /// camera on the chat channel in the same room, and A must show B's picture in its wipe
        /// image for B.
        /// </summary>
        [Fact]
        public void Webcam_BsCameraFramesShowInAsChatCamera()
        {
            Boot("character-A");
            var a = BootImageDistribution();
            VoiceChatUser("character-A", true);
            VoiceChatUser("character-B", false);
            a.ConnectForChat(MMVVServiceManager.ConnectionType.PrivateWorld, "private-room-1");
            var chat = a.GetConnectionInfoFromConnectionType(MMVVServiceManager.ConnectionType.PrivateWorld);
            Assert.NotNull(chat);
            // B joins only once A's own video connection for the chat is up.
            Assert.True(EngineLoop.TickUntil(() => MMVVServiceManager.Instance.IsConnected(chat.videoConnectionType, chat.videoConnectionAlias), 600));

            // B: its camera and its cast controller on the chat camera channel.
            var cast = CameraCast(Other("character-B", "WebCameraForChat", chat.roomId, MMVVEngine.CastMode.OTHERCAST, false, MMVVEngine.UseMode.Video), CastController.UseMode.Chat);
            WebCamImage image = null;
            Assert.True(EngineLoop.TickUntil(() =>
            {
                // Encoding inside the poll keeps frames flowing until A has joined and decoded
                // one.
                cast.Encode();
                image = a.GetWebCamImage("character-B");
                // 80/255 is about 0.314, so the 0.3 threshold passes only once B's real picture
                // arrives, not on an empty or black sprite.
                return image != null && image.image.sprite != null && image.image.sprite.texture.GetPixel(10, 12).r > 0.3f;
            }, 600), "B's frames: " + cast.castCounter + " cast");
            Assert.Equal(new Color32(80, 200, 40, 255), (Color32)image.image.sprite.texture.GetPixel(10, 12));
            cast.Destroy();
        }

        /// <summary>
        /// Sends a JSON request and waits up to 500 ticks for read to return non-null. A read that
        /// returns null therefore fails the test, with the url as the message.
        /// </summary>
        T Request<T>(string url, BaseRequestData form, Func<string, T> read) where T : class
        {
            T answer = null;
            WebRequestManager.Instance.StartRequest(url, WebRequestManager.ReceiveType.Json, form, () => answer = read(WebRequestManager.Instance.JsonText));
            Assert.True(EngineLoop.TickUntil(() => answer != null, 500), url);
            return answer;
        }

        // A cast controller of B's sending what B's camera sees on engine.
        static CastController CameraCast(MMVVEngine engine, CastController.UseMode mode)
        {
            // The feed is 32 by 24 whatever the requested 320 by 240, so the frame texture below
            // is sized from the camera after Play.
            WebCamTexture.StandInFeed(null, 32, 24, Picture(32, 24));
            var camera = new WebCamTexture(WebCamTexture.devices[0].name, 320, 240);
            camera.Play();
            // Copies one captured frame into an RGBA32 texture; Apply commits the pixels before
            // the controller is given it.
            var frame = new Texture2D(camera.width, camera.height, TextureFormat.RGBA32, false);
            frame.SetPixels32(camera.GetPixels32());
            frame.Apply();
            var cast = new CastController();
            cast.Initialize(mode);
            cast.mmvvEngine = engine;
            cast.SetTexture(frame);
            // Turned on last, once the engine and texture are in place.
            cast.encodeEnabled = true;
            return cast;
        }

        /// <summary>
        /// B acts only through HTTP: it logs in and registers a camera share on "ShareMonitor" in
        /// room 7. A then logs in, enters room 7 with its bridge up, asks for the share from a
        /// monitor of that name, and must show B's frames on it.
        /// </summary>
        [Fact]
        public void ShareCamera_AFindsBsShareOnTheMonitorAndShowsItsFrames()
        {
            // B logs in and starts sharing its camera on the room's monitor.
            string b = Request(LoginContainer.URL, LoginContainer.GetRequestData("device-B", "room"), j => LoginContainer.GetResponse(j).__dat).characterUuid;
            // Room 7 and "ShareMonitor" match the room info set and the monitor object created
            // below.
            Request(GimmickContentShareCameraPlayContainer.URL, GimmickContentShareCameraPlayContainer.GetRequestData(7, "ShareMonitor", 32, 24, 0), GimmickContentShareCameraPlayContainer.GetResponse);

            // A logs in and is in the room's world.
            var login = Request(LoginContainer.URL, LoginContainer.GetRequestData("device-A", "room"), j => LoginContainer.GetResponse(j).__dat);
            UserInfoManager.Instance.enabled = true;
            // The result is not asserted. UserInfo is used directly on the next line.
            EngineLoop.TickUntil(() => UserInfoManager.Instance.UserInfo != null, 5);
            UserInfoManager.Instance.UserInfo.SetLoginData(new LoginInfomation { characterUuid = login.characterUuid, accountToken = login.accountToken, characterId = login.characterId, accessKey = login.accessKey });
            Boot(login.characterUuid);
            var a = BootImageDistribution();
            Delta.VtClient.IW_Bridge.Instance.Initialize();
            new GameObject("IW_Bridge").AddComponent<Delta.VtClient.Gimmick.IW_BridgeGimmick>();
            RoomInfoManager.Instance.roomInfo = new RoomInfo { roomId = 7 };

            // A's monitor asks for the share and joins B's camera channel.
            var monitor = new GameObject("ShareMonitor", typeof(RectTransform));
            var screen = monitor.AddComponent<UnityEngine.UI.Image>();
            a.PlayShareWebCamReceiver(monitor);
            Assert.True(EngineLoop.TickUntil(() => a.IsShareWebCamReceiverEnabled(monitor), 500), string.Join("\n", ServerLog));
            MMVVEngine aEngine = null;
            // The assignment inside the condition keeps the found engine for the join below. Any
            // engine whose key starts with this prefix counts, but only once it reports
            // JOIN_SUCCESS.
            Assert.True(EngineLoop.TickUntil(() => (aEngine = MMVVEngineManager.Instance.mmvvEngines.Where(e => e.Key.StartsWith("WebCameraForShare/")).Select(e => e.Value).FirstOrDefault()) != null
                && aEngine.CompareState(MMVVEngine.State.JOIN_SUCCESS), 600));

            // B joins the app room of A's joined engine and casts in Share mode.
            var cast = CameraCast(Other(b, "WebCameraForShare", aEngine.appRoomId, MMVVEngine.CastMode.OTHERCAST, false, MMVVEngine.UseMode.Video), CastController.UseMode.Share);
            Assert.True(EngineLoop.TickUntil(() =>
            {
                cast.Encode();
                return screen.sprite != null && screen.sprite.texture.GetPixel(10, 12).r > 0.3f;
            }, 600), "B's frames: " + cast.castCounter + " cast");
            Assert.Equal(new Color32(80, 200, 40, 255), (Color32)screen.sprite.texture.GetPixel(10, 12));
            cast.Destroy();
        }

        /// <summary>
        /// An engine is created but not connected, and the network thread gets 100 ms of real time
        /// with it roomless. B's later join to another room must still complete, and Other returns
        /// only after the join callback fires.
        /// </summary>
        [Fact]
        public void VideoEngine_MadeAWhileBeforeItsRoomIsSet_LeavesTheNetworkThreadJoiningOthers()
        {
            // A slow main thread between making an engine and ConnectToRoom: the network thread must not join it with no room.
            Boot("character-B");
            MMVVEngineManager.Instance.CreateMMVVEngine("ImageDistribution", null, MMVVEngine.UseMode.Video, VoiceServer);
            // A real sleep, not ticks, because the network thread, not the engine loop, must run
            // in the gap.
            System.Threading.Thread.Sleep(100);
            Assert.NotNull(Other("character-A", "ImageDistribution", "room-video", MMVVEngine.CastMode.OTHERCAST, false, MMVVEngine.UseMode.Video));
        }

        [Fact]
        public void DesktopShare_BsMonitorReachesA()
        {
            AppConfig.MonitorScreenShareEnabled = true;
            // A 160 by 90 desktop at four bytes a pixel, every pixel 30, 100, 200, 255. The
            // decoded pixel is expected as (200, 100, 30, 255), so the first and third bytes come
            // back as blue and red.
            var desktop = new byte[160 * 90 * 4];
            for (int i = 0; i < desktop.Length; i += 4) { desktop[i] = 30; desktop[i + 1] = 100; desktop[i + 2] = 200; desktop[i + 3] = 255; }
            // Put back to a single 1920 by 1080 monitor in the finally block, as is the share
            // flag.
            SL.Screen_Capture.StandInDesktop.SetMonitors(new SL.Screen_Capture.CaptureRect(0, 0, 160, 90));
            SL.Screen_Capture.StandInDesktop.WritePixels(0, desktop);
            try
            {
                // B shares its desktop through its image distribution manager.
                var service = Boot("character-B");
                var b = BootImageDistribution();
                b.SetupMonitorScreen();
                // Waits until the ImageDistribution channel of B's service is connected.
                Assert.True(EngineLoop.TickUntil(() => service.IsConnected(MMVVServiceManager.ConnectionType.ImageDistribution), 600));

                // A on the same channel gets B's frames: the monitor, cropped square to the cast size.
                var a = Other("character-A", "ImageDistribution", service.GetMMVVEngine(MMVVServiceManager.ConnectionType.ImageDistribution).appRoomId, MMVVEngine.CastMode.OTHERCAST, false, MMVVEngine.UseMode.Video);
                byte[] received = null;
                // Keeps whichever packet arrived last. Any packet ends the wait.
                a.RecvDataCallback = (engine, data, seqnum, seqnumSub, sender, senderAppId) => received = data;
                Assert.True(EngineLoop.TickUntil(() => received != null, 600), "nothing cast");

                int size = MonitorScreenController.CastTextureSize;
                var pixels = new Color32[size * size];
                // Both buffers are pinned so the native decoder gets fixed addresses: it reads the
                // packet and writes size by size pixels straight into the array.
                var handle = System.Runtime.InteropServices.GCHandle.Alloc(pixels, System.Runtime.InteropServices.GCHandleType.Pinned);
                var packet = System.Runtime.InteropServices.GCHandle.Alloc(received, System.Runtime.InteropServices.GCHandleType.Pinned);
                IntPtr decoder = FFmpeg.CreateDecoder();
                FFmpeg.Decode(decoder, packet.AddrOfPinnedObject(), received.Length, size, size);
                FFmpeg.UpdateTexture2D(decoder, handle.AddrOfPinnedObject(), size, size);
                FFmpeg.DeleteDecoder(decoder);
                packet.Free();
                handle.Free();
                // This is the centre pixel: for example, at size 64 the index is 2048 + 32 = 2080,
                // row 32 and column 32. The desktop is uniform, so the square crop leaves it the
                // same colour.
                Assert.Equal(new Color32(200, 100, 30, 255), pixels[size * size / 2 + size / 2]);
                b.FinishMonitorScreen();
            }
            finally
            {
                AppConfig.MonitorScreenShareEnabled = false;
                SL.Screen_Capture.StandInDesktop.SetMonitors(new SL.Screen_Capture.CaptureRect(0, 0, 1920, 1080));
            }
        }

        /// <summary>B logged in and in room 7's world, its bridge up and its camera feeding a picture.</summary>
        ImageDistributionServiceManager BootBWithItsCamera(out LoginData login)
        {
            Delta.SaveData.SaveDataManager.Initialize();   // as the boot does: the chosen camera is saved per user
            // The same device and room as the earlier share test, so the server returns B's
            // character.
            login = Request(LoginContainer.URL, LoginContainer.GetRequestData("device-B", "room"), j => LoginContainer.GetResponse(j).__dat);
            UserInfoManager.Instance.enabled = true;
            EngineLoop.TickUntil(() => UserInfoManager.Instance.UserInfo != null, 5);
            UserInfoManager.Instance.UserInfo.SetLoginData(new LoginInfomation { characterUuid = login.characterUuid, accountToken = login.accountToken, characterId = login.characterId, accessKey = login.accessKey });
            Boot(login.characterUuid);
            var b = BootImageDistribution();
            Delta.VtClient.IW_Bridge.Instance.Initialize();
            new GameObject("IW_Bridge").AddComponent<Delta.VtClient.Gimmick.IW_BridgeGimmick>();
            RoomInfoManager.Instance.roomInfo = new RoomInfo { roomId = 7 };
            // The camera feed is the same 32 by 24 picture the other helpers use.
            WebCamTexture.StandInFeed(null, 32, 24, Picture(32, 24));
            return b;
        }

        /// <summary>
        /// B starts the share from the client's own set-up popup. The server then reports it as
        /// playing at 32 wide under B's uuid, and a separate engine joined to B's share channel
        /// receives B's frames.
        /// </summary>
        [Fact]
        public void ShareCamera_BStartsFromTheSetupPopupAndASeesTheShareAndItsFrames()
        {
            // B logs in, is in the room's world and picks its camera in the set-up popup.
            var b = BootBWithItsCamera(out var login);
            var monitor = new GameObject("ShareMonitor", typeof(RectTransform));
            monitor.AddComponent<UnityEngine.UI.Image>();

            b.PlayShareWebCamSender(monitor, 0);
            var popup = Delta.Ui.Common.PopupManager.Instance.GetPopup() as Delta.Ui.Common.SetupShareCameraPopup;
            Assert.NotNull(popup);
            var ok = popup.eventbtn.GetComponent<UnityEngine.UI.Button>();
            // The popup's OK button becomes interactable only after the camera has started, so
            // pressing it earlier would test nothing.
            Assert.True(EngineLoop.TickUntil(() => ok.interactable, 500), "the camera never started");
            popup.eventbtn.ButtonAction_play();
            Assert.True(EngineLoop.TickUntil(() => b.IsShareWebCamSenderEnabled(monitor), 500), string.Join("\n", ServerLog));

            // A sees the share on the monitor (the server's status) and B's frames on B's camera channel.
            // (B's own request queue stops at the sync message to the world, which this test has no realtime room for.)
            string answer;
            // A form post of room_id and gimmick_name straight to the HTTP port, bypassing
            // WebRequestManager.
            using (var web = new System.Net.WebClient())
                answer = System.Text.Encoding.UTF8.GetString(web.UploadValues("http://127.0.0.1:" + Server.HttpPort + "/" + GimmickContentShareCameraStatusContainer.URL,
                    new System.Collections.Specialized.NameValueCollection { { "room_id", "7" }, { "gimmick_name", "ShareMonitor" } }));
            var status = GimmickContentShareCameraStatusContainer.GetResponse(answer).__dat;
            Assert.Equal(1, status.status);
            Assert.Equal(login.characterUuid, status.shareCharacterUuid);
            Assert.Equal(32, status.resolutionWidth);
            MMVVEngine bEngine = null;
            Assert.True(EngineLoop.TickUntil(() => (bEngine = MMVVEngineManager.Instance.mmvvEngines.Where(e => e.Key.StartsWith("WebCameraForShare/")).Select(e => e.Value).FirstOrDefault()) != null
                && bEngine.CompareState(MMVVEngine.State.JOIN_SUCCESS), 600));
            var a = Other("character-A", "WebCameraForShare", bEngine.appRoomId, MMVVEngine.CastMode.OTHERCAST, false, MMVVEngine.UseMode.Video);
            byte[] received = null;
            a.RecvDataCallback = (engine, data, seqnum, seqnumSub, sender, senderAppId) => received = data;
            Assert.True(EngineLoop.TickUntil(() => received != null, 600), "nothing cast");
            // BitConverter reads in the machine's byte order: an int width at offset 0 and an int
            // height at offset 4.
            Assert.Equal(32, BitConverter.ToInt32(received, 0));   // the codec stand-in's frame: width, height, pixels
            Assert.Equal(24, BitConverter.ToInt32(received, 4));
        }

        /// <summary>
        /// B shares its camera directly and then starts its chat camera on the same monitor
        /// transform. After that, the share channel is dropped. Over the next retry pass, nothing
        /// may be logged from UpdateControl, and the share must no longer be enabled.
        /// </summary>
        [Fact]
        public void ShareCamera_StartingTheChatCameraEndsTheOwnShare_SoItsRetryHasNothingToResend()
        {
            var b = BootBWithItsCamera(out var login);
            var monitor = new GameObject("ShareMonitor", typeof(RectTransform));
            var camera = new WebCameraController.SelectedWebCameraInfo { webCamDevice = WebCamTexture.devices[0], textureWidth = 32, textureHeight = 24 };
            b.SetupWebCameraForShareSender(b.CreateShareWebCameraInfo(login.characterUuid, monitor, 32, 24, false), camera);
            Assert.True(EngineLoop.TickUntil(() => b.IsShareWebCamSenderEnabled(monitor), 500), string.Join("\n", ServerLog));

            // B turns the chat camera on, then the share's engine drops; the retry every 3 s runs.
            b.SetupWebCameraForChatSender(monitor.transform, camera);
            // The alias is the uuid's hash as eight upper-case hex digits. It must equal the alias
            // the share channel was opened under, or nothing is disconnected.
            MMVVServiceManager.Instance.Disconnect(MMVVServiceManager.ConnectionType.WebCameraForShare, ((uint)login.characterUuid.GetHashCode()).ToString("X8"));
            var errors = new System.Collections.Generic.List<string>();
            // Collects every message whose stack trace passes through UpdateControl, whatever its
            // log type.
            Application.LogCallback onLog = (text, trace, type) => { if (trace.Contains("UpdateControl")) errors.Add(text); };   // the retry pass
            Application.logMessageReceived += onLog;
            float past = Time.realtimeSinceStartup + 3.5f;   // the retry's clock is the real one
            // Ticks until 3.5 real seconds have passed, with a 5000-tick ceiling. The result is
            // not asserted.
            EngineLoop.TickUntil(() => Time.realtimeSinceStartup > past, 5000);
            Application.logMessageReceived -= onLog;
            Assert.Empty(errors);
            Assert.False(b.IsShareWebCamSenderEnabled(monitor));   // the share was ended with the chat camera's start
        }

        /// <summary>
        /// B's share is played and then stopped over HTTP before A exists. A's monitor must ask the
        /// server for the status, and then neither enable the receiver nor create a share engine.
        /// </summary>
        [Fact]
        public void ShareCamera_AStoppedShareIsNotJoined()
        {
            Request(LoginContainer.URL, LoginContainer.GetRequestData("device-B", "room"), j => LoginContainer.GetResponse(j).__dat);
            Request(GimmickContentShareCameraPlayContainer.URL, GimmickContentShareCameraPlayContainer.GetRequestData(7, "ShareMonitor", 32, 24, 0), GimmickContentShareCameraPlayContainer.GetResponse);
            Request(GimmickContentShareCameraStopContainer.URL, GimmickContentShareCameraStopContainer.GetRequestData(7, "ShareMonitor"), GimmickContentShareCameraStopContainer.GetResponse);

            Boot("character-A");
            var a = BootImageDistribution();
            RoomInfoManager.Instance.roomInfo = new RoomInfo { roomId = 7 };
            var monitor = new GameObject("ShareMonitor", typeof(RectTransform));
            a.PlayShareWebCamReceiver(monitor);
            // Any server log line for the status request proves that A asked.
            Assert.True(EngineLoop.TickUntil(() => ServerLog.Count(l => l.Contains("share_camera/status")) > 0, 500));
            // The condition never holds, so this runs all 10 ticks, giving A time to act on the
            // status answer.
            EngineLoop.TickUntil(() => false, 10);
            Assert.False(a.IsShareWebCamReceiverEnabled(monitor));
            Assert.DoesNotContain(MMVVEngineManager.Instance.mmvvEngines.Keys, key => key.StartsWith("WebCameraForShare/"));
        }

        /// <summary>
        /// The codec runs at 24 kHz mono with DTX on. 960 samples make a 40 ms frame, matching the
        /// 40 ms delay setting. An empty packet decodes to nothing before any frame, and to a full
        /// frame after one.
        /// </summary>
        [Fact]
        public void OpusDecoder_ConcealsDtxFramesAndEmptyPackets()
        {
            var encoder = new POpusCodec.OpusEncoder(POpusCodec.Enums.SamplingRate.Sampling24000, POpusCodec.Enums.Channels.Mono, 20000, POpusCodec.Enums.OpusApplicationType.Voip, POpusCodec.Enums.Delay.Delay40ms) { DtxEnabled = true };
            var decoder = new POpusCodec.OpusDecoder(POpusCodec.Enums.SamplingRate.Sampling24000, POpusCodec.Enums.Channels.Mono);
            Assert.Empty(decoder.DecodePacketFloat(new byte[0], 0));   // nothing to conceal before the first frame

            ushort seqnum = 1;
            int dtxPackets = 0;
            for (int frame = 0; frame < 40; frame++, seqnum++)
            {
                var pcm = new short[960];
                if (frame < 10)
                    for (int i = 0; i < pcm.Length; i++) pcm[i] = (short)(8000 * Math.Sin(2 * Math.PI * 440 * (frame * 960 + i) / 24000.0));
                byte[] packet = encoder.Encode(pcm);
                // A packet of two bytes or fewer counts as a DTX frame. The silent stretch must
                // produce at least one.
                if (packet.Length <= 2) dtxPackets++;
                Assert.Equal(960, decoder.DecodePacketFloat(packet, seqnum).Length);
            }
            Assert.True(dtxPackets > 0);
            // seqnum is 41 here, one past the last frame, and the empty packet is concealed as 960
            // samples.
            Assert.Equal(960, decoder.DecodePacketFloat(new byte[0], seqnum).Length);   // a lost frame of the last frame's length
        }

        /// <summary>
        /// B talks through the booted client on the Normal channel with transmission on. A listens
        /// with its own NEARCAST engine and must play a 440 Hz tone, even after a silent gap.
        /// </summary>
        [Fact]
        public void Voice_BsToneIsPlayedByAsEngine()
        {
            // B talks through the app's own driver; A listens with an engine of its own.
            var b = Boot("character-B");
            bool bJoined = false;
            // MakeChannelName gives the channel both users then join.
            b.Connect(MMVVServiceManager.ConnectionType.Normal, b.MakeChannelName(), true, () => bJoined = true);
            Assert.True(EngineLoop.TickUntil(() => bJoined, 600));
            var a = Other("character-A", "Normal", b.MakeChannelName(), MMVVEngine.CastMode.NEARCAST, false);

            // A pause in the middle: the encoder's DTX sends silence as frames of no bytes, which A must conceal.
            int t = 0, crossings = 0, heard = 0;
            uint receivedBeforeTalkingAgain = 0;
            float peak = 0, last = 0;
            var played = new float[1024];
            for (int frame = 0; frame < 300; frame++)
            {
                var tone = new float[400];
                for (int i = 0; i < tone.Length; i++, t++)
                    tone[i] = frame >= 100 && frame < 150 ? 0f : 0.5f * Mathf.Sin(2 * Mathf.PI * 440 * t / MMVVEngine.micFrequency);
                Microphone.StandInFeed(null, tone);
                EngineLoop.Tick();
                // Real time for the network thread to carry the frame to A before A's playback is
                // read.
                System.Threading.Thread.Sleep(5);
                // Reads 1024 interleaved samples for two channels. The loop below steps by 2, so
                // only the first channel is measured.
                a.ReadMixedPlaybackSamples(played, 2);
                // Snapshot at the end of the gap. Reception after it must grow by more than 20.
                if (frame == 150) receivedBeforeTalkingAgain = a.totalCastReceived;
                // Only frames 220 to 299 are measured, well after speech resumes: 80 frames of 512
                // samples make heard 40960.
                if (frame < 220) continue;
                for (int i = 0; i < played.Length; i += 2, heard++)
                {
                    if ((played[i] > 0) != (last > 0)) crossings++;
                    last = played[i];
                    peak = Math.Max(peak, Math.Abs(played[i]));
                }
            }
            // 440 Hz crosses zero 880 times a second of what A plays.
            Assert.True(a.totalCastReceived > receivedBeforeTalkingAgain + 20, "A stopped receiving");
            // At an output rate of 48000, 880 × 40960 / 48000 gives about 751 crossings, so 563 to
            // 939 pass the 25 percent band.
            float expected = 880f * heard / AudioSettings.outputSampleRate;
            Assert.True(peak > 0.02f && Math.Abs(crossings - expected) < expected * 0.25f, "peak " + peak + ", " + crossings + " zero crossings for " + expected);
        }
    }
}
