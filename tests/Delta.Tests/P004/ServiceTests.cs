using System;
using System.Linq;
using Delta.RozettaAPI;
using UnityEngine;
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
        public ServiceTests()
        {
            string translation = "http://127.0.0.1:" + Server.TranslationPort;
            Environment.SetEnvironmentVariable("DELTA_TRANSLATE_SERVER", translation);
            Environment.SetEnvironmentVariable("DELTA_SPEECH_SERVER", translation);
        }

        [Fact]
        public void Translation_TwoSentencesComeBackMarked_AndASpokenFrameComesBackAsText()
        {
            var manager = new GameObject("RozettaProgramManager").AddComponent<RozettaProgramManager>();
            bool done = false, failed = false;
            manager.RequestRozettaTextChange(RozettaProgramManager.FIELDIDS["全体"], "en", "ja", new[] { "This is a pen.", "I like apple." }, null, () => done = true, () => failed = true);
            Assert.True(EngineLoop.TickUntil(() => done || failed, 600) && done);
            var texts = manager.GetComponent<RozettaTextChangeAPI>().GetCustomTextInfos;
            Assert.Equal(new[] { "[ja] This is a pen.", "[ja] I like apple." }, texts.Select(t => t.changeText));

            // Speech: the session opens the stream, sends what the microphone gave and has the recognised text translated.
            manager.StartSpeechClient(RozettaProgramManager.FIELDIDS["全体"], "ja", "en");
            var voice = manager.GetComponent<RozettaVoiceChangeTextAPI>();
            Assert.True(EngineLoop.TickUntil(() => voice.getSocketComFlag, 600), "the speech stream did not start");
            mmvv.MMVVEngineManager.Instance.PushVoiceRecognitionSamples(160, new short[320]);
            mmvv.MMVVEngineManager.Instance.AddVoiceRecognitionBuffer(160);
            Assert.True(EngineLoop.TickUntil(() => texts.Count == 3, 600), "no recognised text was translated");
            Assert.Equal("[en] [ja] 320 bytes of audio", texts[2].changeText);
            manager.StopSpeechClient();
            EngineLoop.TickUntil(() => voice == null, 100);
        }
    }
}
