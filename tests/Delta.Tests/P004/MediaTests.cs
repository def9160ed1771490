using System;
using System.Linq;
using Delta.Core.Utility;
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
        readonly bool savedVoice = AppConfig.VoiceChatEnabled;

        public MediaTests()
        {
            AppConfig.VoiceChatEnabled = true;
            Environment.SetEnvironmentVariable("DELTA_VOICE_SERVER", "127.0.0.1");
        }

        public override void Dispose()
        {
            MMVVEngineManager.Instance.Destroy();
            AppConfig.VoiceChatEnabled = savedVoice;
            Environment.SetEnvironmentVariable("DELTA_VOICE_SERVER", null);
            base.Dispose();
        }

        ServerInfo[,] VoiceServer => new[,] { { new ServerInfo("null", (ushort)Server.VoicePorts[0], Mrs3.MrsConnectionType.TCP) } };

        // The service manager as the boot makes it, logged in as uuid with its voice servers pointed at the stand-in.
        MMVVServiceManager Boot(string uuid)
        {
            var go = UnityEngine.Object.Instantiate(Resources.Load("Prefab/MMVV/MMVVServiceManager") as GameObject);
            EngineLoop.Tick();
            var service = go.GetComponent<MMVVServiceManager>();
            Assert.True(service.Login(uuid, "room-1"));
            Delta.Sound.SoundDeviceChangeManager.Instance.WorldJoinSetup();   // as joining a world picks the microphone
            foreach (MMVVServiceManager.ConnectionType type in Enum.GetValues(typeof(MMVVServiceManager.ConnectionType)))
                service.SetServerInfos(type, VoiceServer);
            return service;
        }

        // The other user: an engine of its own in the same room.
        MMVVEngine Other(string uuid, string type, string roomId, MMVVEngine.CastMode castMode, bool transmission)
        {
            var manager = new MMVVEngineManager { serverIp = "127.0.0.1" };
            manager.Login(uuid, "room-1");
            bool joined = false;
            var prop = new MMVVEngineManager.ConnectProperties { serverInfos = VoiceServer, castMode = castMode, skipNearcastDistanceCheck = true };
            manager.Connect(type, null, roomId, transmission, prop, () => joined = true, null, null);
            Assert.True(EngineLoop.TickUntil(() => joined, 600));
            return manager.GetMMVVEngine(type, null);
        }

        [Fact]
        public void Voice_BsToneIsPlayedByAsEngine()
        {
            // B talks through the app's own driver; A listens with an engine of its own.
            var b = Boot("character-B");
            bool bJoined = false;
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
                System.Threading.Thread.Sleep(5);
                a.ReadMixedPlaybackSamples(played, 2);
                if (frame == 150) receivedBeforeTalkingAgain = a.totalCastReceived;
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
            float expected = 880f * heard / AudioSettings.outputSampleRate;
            Assert.True(peak > 0.02f && Math.Abs(crossings - expected) < expected * 0.25f, "peak " + peak + ", " + crossings + " zero crossings for " + expected);
        }
    }
}
