using System.Collections.Generic;
using PelnoTia.VoiceChat;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;
using static Delta.Tests.P005.VoiceFixture;

namespace Delta.Tests.P005
{
    [Collection("Engine")]
    public class NormerelVoiceTests
    {
        const int Rate = 16000, Frame = 640;   // the voice's defaults: 16 kHz, 40 ms frames

        [Fact]
        public void SamplesFedToOneVoiceComeOutDecodedInAnothersClip()
        {
            ResetEngine();
            var sender = Voice(true, 1);
            var receiver = Voice(false, 2);
            var targets = new List<NormerelTargets>();
            // Forwarding inside the send handler links the two voices without a network, so each
            // encoded frame reaches the receiver in the tick that sent it.
            sender.onSendVoice = (t, to, ids, reliable, encrypt, header, voice, size) =>
            {
                targets.Add(to);
                receiver.OnRecievedVoice(header, voice, size);
            };
            EngineLoop.Tick(1);
            for (int i = 0; i < 20; i++)
            {
                // Each tick feeds one 640-sample frame; starting at i × Frame keeps the sine's
                // phase continuous from frame to frame.
                Microphone.StandInFeed(null, Sine(Frame, i * Frame, Rate));
                EngineLoop.Tick(1);
            }

            Assert.Equal(20, targets.Count);
            Assert.All(targets, t => Assert.Equal(NormerelTargets.Others, t));
            Assert.True(receiver.StreamingPlayer.isPlaying);
            var clip = receiver.GetComponent<AudioSource>().clip;
            var data = new float[20 * Frame];
            clip.GetData(data, 0);
            // RMS is taken over frames 4 to 20 only; the lower bound 0.175 allows about half the
            // ideal 0.5 / √2 ≈ 0.354.
            float rms = Rms(data, 4 * Frame, 20 * Frame);
            Assert.InRange(rms, 0.5f * 0.35f, 0.5f * 1.0f);   // a 0.5 sine has rms 0.354
        }

        [Fact]
        public void MulticastSendsToTheTargetListAndDebugModeAddsSelf()
        {
            ResetEngine();
            var voice = Voice(true, 1);
            var sent = new List<KeyValuePair<NormerelTargets, int[]>>();
            voice.onSendVoice = (t, to, ids, reliable, encrypt, header, data, size) => sent.Add(new KeyValuePair<NormerelTargets, int[]>(to, ids));
            voice.SendStreamType = StreamType.MULTICAST;
            voice.SetMulticastTarget(new[] { 2, 3 });

            // With targets 2 and 3 and own ID 1, the debug send must carry 2, 3, 1 and the normal
            // sends around it 2, 3.
            voice.OnSendVoice(false, Header(1, Rate), new byte[] { 1 }, 1);
            voice.OnSendVoice(true, Header(2, Rate), new byte[] { 1 }, 1);
            voice.OnSendVoice(false, Header(3, Rate), new byte[] { 1 }, 1);
            Assert.False(voice.DebugMode);         // self was a target of the debug send only
            voice.ClearMulticastTarget();
            voice.OnSendVoice(false, Header(4, Rate), new byte[] { 1 }, 1);

            // Only three sends are seen, because the fourth call comes after ClearMulticastTarget
            // and sends nothing.
            Assert.Equal(3, sent.Count);
            Assert.Equal(NormerelTargets.LimitedPlayer, sent[0].Key);
            Assert.Equal(new[] { 2, 3 }, sent[0].Value);
            Assert.Equal(new[] { 2, 3, 1 }, sent[1].Value);
            Assert.Equal(new[] { 2, 3 }, sent[2].Value);
            Assert.False(voice.DebugMode);
        }

        [Fact]
        public void BroadcastInDebugModeSendsToAll()
        {
            ResetEngine();
            var voice = Voice(true, 1);
            var sent = new List<NormerelTargets>();
            voice.onSendVoice = (t, to, ids, reliable, encrypt, header, data, size) => sent.Add(to);
            voice.OnSendVoice(true, Header(1, Rate), new byte[] { 1 }, 1);
            // At its default stream type, a debug send goes to All, where the normal sends in the
            // first test went to Others.
            Assert.Equal(NormerelTargets.All, Assert.Single(sent));
        }

        [Fact]
        public void MulticastWithoutVoiceTargetSendsNothing()
        {
            ResetEngine();
            var voice = Voice(true, 1);
            voice.VoiceTarget = null;
            int sent = 0;
            voice.onSendVoice = (t, to, ids, reliable, encrypt, header, data, size) => sent++;
            voice.SendStreamType = StreamType.MULTICAST;
            voice.SetMulticastTarget(new[] { 2 });
            // A multicast list alone is not enough: with VoiceTarget null, nothing is sent.
            voice.OnSendVoice(false, Header(1, Rate), new byte[] { 1 }, 1);
            Assert.Equal(0, sent);
        }

        [Fact]
        public void LostMicrophoneReportsErrorThenRestartsAndSendingResumes()
        {
            ResetEngine();
            var voice = Voice(true, 1);
            var events = new List<string>();
            voice.SetMicrophoneErrorHandler(d => events.Add("error"));
            voice.SetMicrophoneRestartHandler(d => events.Add("restart"));
            int sent = 0;
            voice.onSendVoice = (t, to, ids, reliable, encrypt, header, data, size) => sent++;
            EngineLoop.Tick(1);

            Microphone.StandInSetDevices();          // unplugged
            EngineLoop.Tick(90);                     // retries fail without a second report
            Microphone.StandInSetDevices("Mic");
            EngineLoop.Tick(70);                     // next retry (1 s) finds it
            Microphone.StandInFeed(null, Sine(Frame, 0, Rate));
            EngineLoop.Tick(1);

            // After 90 ticks without a device and 70 with it back, exactly one error and one
            // restart are expected, and the one frame fed afterwards gives one send.
            Assert.Equal(new[] { "error", "restart" }, events);
            Assert.Equal(1, sent);
        }

        [Fact]
        public void RemoteVoiceIsNotRecordedAndOwnVoiceIsNotPlayedBack()
        {
            ResetEngine();
            var remote = Voice(false, 2);
            var local = Voice(true, 1);
            EngineLoop.Tick(1);
            Assert.False(remote.GetComponent<NormerelMicrophone>().IsRecording);

            foreach (var p in Packets(12, Rate, 40, PelnoTia.VoiceChat.Codec.Opus.Application.VoIP))
                local.OnRecievedVoice(Header(1, Rate), p, p.Length);
            // Twelve packets received by the local voice must leave its player with nothing
            // queued.
            Assert.Equal(0, local.StreamingPlayer.RemainSamples);
        }
    }
}
