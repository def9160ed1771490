/*
 * Runs the client's own managers against a local test server on the loopback address and drives
 * the engine by ticking frames until each asynchronous step reports back. The constructor points
 * the translation and speech endpoints at the server's translation port and turns SSL off, so
 * every test starts with those settings. Each test then builds the objects it needs or reaches
 * shared singletons, starts the work, and polls with EngineLoop.TickUntil under a frame limit.
 * Results are checked on component state, on callbacks, or on what the server logged through
 * ServerSaw, and the "Engine" collection keeps these tests from running in parallel with the other
 * engine tests.
 */
using System;
using System.Collections.Specialized;
using System.Linq;
using System.Net;
using Delta.Avatar;
using Delta.Core.Utility;
using Delta.EditMode;
using Delta.Network.Container;
using Delta.Network.Inventory;
using Delta.Network.Master;
using Delta.RozettaAPI;
using Delta.ShopifyEC;
using Delta.Sound;
using Delta.Ui.Common;
using Delta.Webview;
using IwSdk.Component.Area;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;
using UnityEngine.StandIn;
using Xunit;

namespace Delta.Tests.P004
{
    /// <summary>
    /// The client's services through its own managers against the GameServer stand-in on 127.0.0.1: translation and
    /// speech to text, web views, sound, staff edit mode, inventory, deep links and timelines.
    /// </summary>
    [Collection("Engine")]
    public class ServiceTests : ClientTest
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so this runs before every test and puts the
        /// process-wide environment variables back after a test that changes them.
        /// </summary>
        public ServiceTests()
        {
            // Translation and speech share this one port, so both variables get the same address.
            string translation = "http://127.0.0.1:" + Server.TranslationPort;
            Environment.SetEnvironmentVariable("DELTA_TRANSLATE_SERVER", translation);
            Environment.SetEnvironmentVariable("DELTA_SPEECH_SERVER", translation);
            // The flag is static, so requests go out as plain HTTP for every later request in the
            // process.
            Delta.Network.WebRequest.WebRequestManager.SSLEnabled = false;
        }

        [Fact]
        public void Translation_TwoSentencesComeBackMarked_AndASpokenFrameComesBackAsText()
        {
            var manager = new GameObject("RozettaProgramManager").AddComponent<RozettaProgramManager>();
            bool done = false, failed = false;
            // The two callbacks only raise flags, and the engine has to be ticked for the request
            // to make progress.
            manager.RequestRozettaTextChange(RozettaProgramManager.FIELDIDS["全体"], "en", "ja", new[] { "This is a pen.", "I like apple." }, null, () => done = true, () => failed = true);
            // TickUntil is false if neither flag rises within 600 frames, and the added && done
            // makes a reported failure fail the test as well.
            Assert.True(EngineLoop.TickUntil(() => done || failed, 600) && done);
            var texts = manager.GetComponent<RozettaTextChangeAPI>().GetCustomTextInfos;
            // The server prefixes each sentence with its target language and keeps their order, so
            // "This is a pen." comes back as "[ja] This is a pen.".
            Assert.Equal(new[] { "[ja] This is a pen.", "[ja] I like apple." }, texts.Select(t => t.changeText));

            // Speech: the session opens the stream, sends what the microphone gave and has the recognised text translated.
            manager.StartSpeechClient(RozettaProgramManager.FIELDIDS["全体"], "ja", "en");
            var voice = manager.GetComponent<RozettaVoiceChangeTextAPI>();
            // The stream counts as open once the speech component raises its socket flag.
            Assert.True(EngineLoop.TickUntil(() => voice.getSocketComFlag, 600), "the speech stream did not start");
            mmvv.MMVVEngineManager.Instance.PushVoiceRecognitionSamples(160, new short[320]);
            mmvv.MMVVEngineManager.Instance.AddVoiceRecognitionBuffer(160);
            // texts is the same live list as above, so the recognised and translated sentence
            // shows up as a third entry.
            Assert.True(EngineLoop.TickUntil(() => texts.Count == 3, 600), "no recognised text was translated");
            // The recognised text "[ja] 320 bytes of audio" is translated again to English, which
            // puts "[en] " in front of it.
            Assert.Equal("[en] [ja] 320 bytes of audio", texts[2].changeText);
            manager.StopSpeechClient();
            // The result is not asserted, and because Unity's == treats a destroyed component as
            // null, the loop ends once the component is gone.
            EngineLoop.TickUntil(() => voice == null, 100);
        }

        [Fact]
        public void Translation_AnUnreachableServerReportsTheFailure()
        {
            // Binding port 0 makes the operating system pick a free port, which is read back and
            // then released, so nothing is listening on it for the request below.
            var closed = new System.Net.Sockets.TcpListener(IPAddress.Loopback, 0);
            closed.Start();
            int port = ((IPEndPoint)closed.LocalEndpoint).Port;
            closed.Stop();
            // This overrides the constructor's value for this test only, because the next test's
            // constructor sets it back.
            Environment.SetEnvironmentVariable("DELTA_TRANSLATE_SERVER", "http://127.0.0.1:" + port);
            var manager = new GameObject("RozettaProgramManager").AddComponent<RozettaProgramManager>();
            bool done = false, failed = false;
            manager.RequestRozettaTextChange(RozettaProgramManager.FIELDIDS["全体"], "en", "ja", new[] { "This is a pen." }, null, () => done = true, () => failed = true);
            // Here the test passes only if the failure callback ran.
            Assert.True(EngineLoop.TickUntil(() => done || failed, 600) && failed);
        }

        [Fact]
        public void WebView_TheShopOpensItsPageInTheIndicateArea()
        {
            var web = SingletonMonoBehaviour<WebviewControl>.Instance;
            web.Initialized();
            const string page = "http://127.0.0.1:9/shop/products/1";
            // The shop call is made with a null first argument and only the page's URL.
            SingletonMonoBehaviour<ShopifyECManager>.Instance.CoolShopifyECGimmick(null, page);

            var area = web.IndicateAreaObj.GetComponent<IndicateArea>();
            var view = area.webviewArea.GetComponentInChildren<Vuplex.WebView.CanvasWebViewPrefab>();
            // The URL the web view was asked to load has to be the shop page exactly as it was
            // given.
            Assert.Equal(page, ((Vuplex.WebView.StandInWebView)view.WebView).Url);
            // An active head shows that the indicate area was opened to display the page.
            Assert.True(area.head.gameObject.activeSelf);
        }

        [Fact]
        public void EditMode_TheEditMenuListsTheNoSpeakingAreasAndAsksForTheirState()
        {
            // The area has to be in the scene before WorldJoinSetUp, which is when the edit menu
            // gathers its rows.
            new GameObject("Stage front").AddComponent<IW_NotSpeakerArea>();
            SingletonMonoBehaviour<EditModeManager>.Instance.WorldJoinSetUp();

            // Passing true also finds the row while it sits under inactive objects.
            var row = SingletonMonoBehaviour<EditModeManager>.Instance.getEditUI.GetComponentInChildren<NotSpeakerAreaElement>(true);
            Assert.Equal("Stage front", row.getNotSpeakerAreaName);
            // Besides the row, the setup must also request the gimmick content list from the
            // server.
            Assert.True(EngineLoop.TickUntil(() => ServerSaw(GimmickContentListContainer.URL), 600));
        }

        [Fact]
        public void Sound_AnEffectAndTheBgmPlayAtTheirVolumes()
        {
            IWSound.SetMixerVolume(AudioType.SE, 0.5f);
            IWSound.SetMixerVolume(AudioType.APP, 0.25f);
            IWSound.PlaySe("se_privatevoicechatjoin");
            IWSound.PlayBgm("bgm_001", 1f);

            var se = IWAudioManager.Instance.seIWAudioPlayer.Single();
            Assert.Equal("se_privatevoicechatjoin", se.name);
            Assert.True(se.audioSource.isPlaying);
            // Ninety frames, which is 1.5 s at the 60 frames a second the counts here assume, run
            // longer than the effect, so the effect stops.
            EngineLoop.Tick(90);
            var bgm = IWAudioManager.Instance.CurrentBGM;
            Assert.True(bgm.audioSource.isPlaying && !se.audioSource.isPlaying);
            // The BGM source's own volume has to be 0.8, while the 0.25 and 0.5 set above are read
            // back from the mixer, not from the sources.
            Assert.Equal(0.8f, bgm.audioSource.volume, 3);
            Assert.Equal(0.25f, IWSound.GetMixerVolume(AudioType.APP), 3);
            Assert.Equal(0.5f, IWSound.GetMixerVolume(AudioType.SE), 3);
        }

        [Fact]
        public void Sound_ABgmPlayedAgainWhileItFadesOutKeepsPlaying()
        {
            IWSound.PlayBgm("bgm_001", 0f);
            var bgm = IWAudioManager.Instance.CurrentBGM;
            // At 60 frames a second, a 1 s fade is half done after the 30 frames below.
            bgm.StopWithFadeOut(1f);
            EngineLoop.Tick(30);    // half way down
            bgm.Play();
            EngineLoop.Tick(60);    // past the end of the fade
            // Calling Play halfway through must cancel the fade's stop, or the source would be
            // silent 60 frames later.
            Assert.True(bgm.audioSource.isPlaying);
        }

        [Fact]
        public void Sound_APausedEffectStaysUntilItIsResumed()
        {
            IWSound.PlaySe("se_privatevoicechatjoin");
            var se = IWAudioManager.Instance.seIWAudioPlayer.Single();
            se.Pause();
            EngineLoop.Tick(90);    // longer than the effect
            // Pausing must keep the finished effect from being switched off and dropped from the
            // player list.
            Assert.True(se.gameObject.activeSelf);
            Assert.Contains(se, IWAudioManager.Instance.seIWAudioPlayer);
        }

        [Fact]
        public void Inventory_ListsTheAccountsItemsByTheirCategories()
        {
            // Logging this device in on the server first gives the account whose items are fetched
            // below.
            using (var web = new WebClient())
                web.UploadValues("http://127.0.0.1:" + Server.HttpPort + "/login", new NameValueCollection { { "device_password", "inventory-test-device" } });
            var masters = SingletonMonoBehaviour<MasterDataManager>.Instance;
            masters.Init(Singleton<Delta.Core.Language.ApplicationLanguage>.Instance.Language);
            // the item and category masters, as the main scene downloads them
            var versions = new[] { "mst_item", "mst_category" }.Select(n => new MasterVersionRecord { name = n, version = 1 }).ToArray();
            bool loaded = false;
            // Each nested coroutine is yielded, so the version check ends before the download
            // starts, and loaded is set only after both are done.
            System.Collections.IEnumerator Download()
            {
                yield return masters.StartCoroutine(masters.DownloadCheck(versions));
                yield return masters.StartCoroutine(masters.DownloadMasters());
                loaded = true;
            }
            // Calling ToString on the singletons only makes them exist, and the tick lets them
            // start up before any request is sent.
            Delta.SaveData.SaveDataManager.Initialize();
            SingletonMonoBehaviour<UserInfoManager>.Instance.ToString();
            SingletonMonoBehaviour<Delta.Network.WebRequest.WebRequestManager>.Instance.ToString();
            EngineLoop.Tick(1);
            masters.StartCoroutine(Download());
            Assert.True(EngineLoop.TickUntil(() => loaded, 3000));

            InventoryManager.Initialize();
            var fetch = InventoryManager.Instance.GetInventoryData();
            // MoveNext is called once per tick by the condition, so the fetch moves one step a
            // frame until it reports that it is finished.
            Assert.True(EngineLoop.TickUntil(() => !fetch.MoveNext(), 3000));
            // Each owned copy is listed on its own, so three of item 1001 and one of 1002 give
            // four entries in category 1.
            Assert.Equal(new[] { 1001, 1001, 1001, 1002 }, InventoryManager.Instance.GetItemListToCategory<InventoryContainer.ItemData>(1).Select(i => i.mstId));
            Assert.Equal(3001, InventoryManager.Instance.GetItemListToLargeCategory<InventoryContainer.ItemBase>(3).Single().mstId);
            Assert.Equal("Clap", Singleton<InventoryMasterManager>.Instance.GetItemMaster(1001).name);
        }

        [Fact]
        public void Inventory_FetchedAgain_ListsEachItemOnce()
        {
            using (var web = new WebClient())
                web.UploadValues("http://127.0.0.1:" + Server.HttpPort + "/login", new NameValueCollection { { "device_password", "inventory-test-device" } });
            Delta.SaveData.SaveDataManager.Initialize();
            SingletonMonoBehaviour<UserInfoManager>.Instance.ToString();
            SingletonMonoBehaviour<Delta.Network.WebRequest.WebRequestManager>.Instance.ToString();
            EngineLoop.Tick(1);

            // as each start of the main scene fetches it
            InventoryManager.Initialize();
            for (int i = 0; i < 2; i++)
            {
                var fetch = InventoryManager.Instance.GetInventoryData();
                Assert.True(EngineLoop.TickUntil(() => !fetch.MoveNext(), 3000));
            }
            // The count stays at 3 after the second fetch, so that fetch must replace the first
            // one's items and not add to them.
            Assert.Equal(3, InventoryManager.Instance.GetItemCount(1001));
        }

        [Fact]
        public void DeepLink_ALinkWithATokenReachesItsEventsRoom()
        {
            var links = SingletonMonoBehaviour<UniversalDeepLinkManager>.Instance;
            // The link parameters are static, so this clears what earlier tests left.
            UniversalDeepLinkManager.RemoveAllParameter();
            var link = UniversalDeepLinkManager.DecodeQueryParameters(new Uri(UniversalDeepLinkManager.URLScheme + "?ec=event_0001&token=guest-0001-a7c3"));
            foreach (var kv in link) UniversalDeepLinkManager.SetParameter(kv.Key, kv.Value);
            // A link that carries a token is not a guest direct link.
            Assert.False(UniversalDeepLinkManager.IsGuestDirectLink);

            links.DirectLinkAllow();
            // isEndDirectLinkAllow is raised only once the server has accepted the link.
            Assert.True(EngineLoop.TickUntil(() => links.isEndDirectLinkAllow, 600));
            // The world to log into comes from the server's answer for this event and token.
            Assert.Equal("6f1c2a4e-0b1d-5e7a-9c3f-2d8e4b6a1c01", SingletonMonoBehaviour<UserInfoManager>.Instance.LoginWorldUuid);
            Assert.False(AppConfig.IsJoinGuest);
            Assert.Equal("event_0001", AppConfig.EventCode);
        }

        /// <summary>A token ending in padding (base64's '='): the link keeps it whole. The fault: empty pieces between the
        /// '=' were dropped, so "Z3Vlc3Q==" came out as "Z3Vlc3Q" and the event refused the token.</summary>
        [Fact]
        public void DeepLink_ATokenEndingInPaddingKeepsItsEqualsSigns()
        {
            var link = UniversalDeepLinkManager.DecodeQueryParameters(new Uri(UniversalDeepLinkManager.URLScheme + "?ec=event_0001&token=Z3Vlc3Q=="));
            // The value after "token=" has to come back with both of its trailing '=' intact.
            Assert.Equal("Z3Vlc3Q==", link[UniversalDeepLinkManager.TokenKey]);
            Assert.Equal("event_0001", link[UniversalDeepLinkManager.EventCodeKey]);
        }

        [Fact]
        public void DeepLink_ATokenTheEventDidNotGiveOutIsRefused()
        {
            var links = SingletonMonoBehaviour<UniversalDeepLinkManager>.Instance;
            UniversalDeepLinkManager.RemoveAllParameter();
            UniversalDeepLinkManager.SetParameter(UniversalDeepLinkManager.EventCodeKey, "event_0001");
            UniversalDeepLinkManager.SetParameter(UniversalDeepLinkManager.TokenKey, "forged-token");

            links.DirectLinkAllow();
            // The request reaching the server is awaited first, and the 10 extra frames give its
            // answer time to be handled.
            Assert.True(EngineLoop.TickUntil(() => ServerSaw("direct_link/allow"), 600));
            EngineLoop.Tick(10);
            Assert.False(links.isEndDirectLinkAllow);
            // A refused token leaves the link unfinished and no world set to log into.
            Assert.Equal("", SingletonMonoBehaviour<UserInfoManager>.Instance.LoginWorldUuid);
        }

        [Fact]
        public void Timeline_ALightTrackChangesTheLightByItsClipsWeight()
        {
            var light = new GameObject("Stage light").AddComponent<Light>();
            light.intensity = 1f;
            var timeline = ScriptableObject.CreateInstance<TimelineAsset>();
            // The timeline has a fixed 3 s length, and its clip runs from 0.5 s to 2.0 s, easing
            // in over 0.5 s to 1.0 s.
            timeline.durationMode = TimelineAsset.DurationMode.FixedLength;
            timeline.fixedDuration = 3;
            var track = timeline.CreateTrack<LightControlTrack>("Light");
            var clip = track.CreateDefaultClip();
            clip.start = 0.5;
            clip.duration = 1.5;
            clip.easeInDuration = 0.5;
            var settings = ScriptableObject.CreateInstance<LightControlClip>();
            settings.template.intensity = 3f;
            settings.template.color = Color.red;
            clip.asset = settings;
            var director = new GameObject("Director").AddComponent<PlayableDirector>();
            director.playableAsset = timeline;
            director.SetGenericBinding(track, light);
            director.Play();

            // At 60 frames a second, 20 frames is about 0.33 s, which is before the clip starts.
            EngineLoop.Tick(20);    // before the clip: the light's own values
            Assert.Equal(1f, light.intensity, 3);
            // After 45 frames, at 0.75 s, the clip is about halfway through its ease-in, so the
            // weight near 0.5 puts the intensity near 1 + 0.5 × (3 − 1) = 2.
            EngineLoop.Tick(25);    // easing in: part of the way
            Assert.InRange(light.intensity, 1.5f, 2.5f);
            // After 90 frames, at 1.5 s, the clip has full weight, so the light takes its
            // intensity of 3 and its red color.
            EngineLoop.Tick(45);    // inside the clip
            Assert.Equal(3f, light.intensity, 3);
            Assert.Equal(Color.red, light.color);
            // After 150 frames, at 2.5 s, the clip has ended at 2.0 s and the light's own values
            // come back.
            EngineLoop.Tick(60);    // after it: back to the light's own values
            Assert.Equal(1f, light.intensity, 3);
        }
    }
}
