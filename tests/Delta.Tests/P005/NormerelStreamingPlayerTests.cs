/*
 * Checks NormerelStreamingPlayer through a receiving NormerelVoice: when playback starts and
 * stops, how gain scales samples and how a backlog is cut back. Each test resets the engine, makes
 * a remote voice with ID 2 through Receiver and feeds it 40 ms Opus packets at 16 kHz, whose
 * frames are 16000 × 40 / 1000 = 640 samples.
 */
using PelnoTia.VoiceChat;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;
using static Delta.Tests.P005.VoiceFixture;
using OpusApplication = PelnoTia.VoiceChat.Codec.Opus.Application;

namespace Delta.Tests.P005
{
    [Collection("Engine")]
    public class NormerelStreamingPlayerTests
    {
        const int Rate = 16000, Frame = 640;

        static NormerelVoice Receiver()
        {
            var voice = Voice(false, 2);
            EngineLoop.Tick(1);
            return voice;
        }

        static void Receive(NormerelVoice voice, byte[][] packets, int from, int count)
        {
            // Sequence indexes start at 1, so packets[0] goes in with index 1 and packets[9] with
            // index 10.
            for (int i = from; i < from + count; i++) voice.OnRecievedVoice(Header((uint)i + 1, Rate), packets[i], packets[i].Length);
        }

        [Fact]
        public void PlaybackStartsAfterBufferCountFrames()
        {
            ResetEngine();
            var voice = Receiver();
            var packets = Packets(10, Rate, 40, OpusApplication.VoIP);
            Receive(voice, packets, 0, 9);
            Assert.False(voice.StreamingPlayer.isPlaying);
            Receive(voice, packets, 9, 1);
            // Nine frames leave the player idle and the tenth starts it, so the start threshold
            // lies between those two counts.
            Assert.True(voice.StreamingPlayer.isPlaying);
        }

        [Fact]
        public void GainInDecibelsScalesTheDecodedSamples()
        {
            ResetEngine();
            var plain = Receiver();
            var quiet = Receiver();
            quiet.StreamingPlayer.CurrentGainDecibel = -20;
            var packets = Packets(4, Rate, 40, OpusApplication.VoIP);
            Receive(plain, packets, 0, 4);
            Receive(quiet, packets, 0, 4);

            var a = new float[4 * Frame];
            var b = new float[4 * Frame];
            plain.GetComponent<AudioSource>().clip.GetData(a, 0);
            quiet.GetComponent<AudioSource>().clip.GetData(b, 0);
            // −20 dB is an amplitude factor of 10^(−20/20) = 0.1, so the quiet clip's RMS must be
            // about a tenth of the plain one's.
            Assert.InRange(Rms(b, 0, b.Length) / Rms(a, 0, a.Length), 0.099f, 0.101f);
        }

        [Fact]
        public void LagBeyondAllowedJumpsPlaybackBackToTheBufferDelay()
        {
            ResetEngine();
            var voice = Receiver();
            var packets = Packets(40, Rate, 40, OpusApplication.VoIP);
            Receive(voice, packets, 0, 40);        // 1.6 s arrives at once
            // After one tick, most of the 40 × 640 = 25600 queued samples must be gone, leaving
            // only the buffer delay.
            EngineLoop.Tick(1);
            // delay = (BufferCount + 1) frames
            Assert.Equal((voice.StreamingPlayer.BufferCount + 1) * Frame, voice.StreamingPlayer.RemainSamples);
        }

        [Fact]
        public void PlaybackStopsWhenItCatchesUpWithTheDecodedData()
        {
            ResetEngine();
            var voice = Receiver();
            Receive(voice, Packets(12, Rate, 40, OpusApplication.VoIP), 0, 12);
            Assert.True(voice.StreamingPlayer.isPlaying);
            EngineLoop.Tick(60);                   // 1 s of play, 0.48 s of data
            Assert.False(voice.StreamingPlayer.isPlaying);
            Assert.Equal(0, voice.StreamingPlayer.RemainSamples);
        }

        [Theory]
        [InlineData(0, Rate)]          // no clip length
        [InlineData(3, 44100)]         // a rate Opus does not decode
        public void PlaybackSettingsThatCannotBeMetFail(int clipSec, int rate)
        {
            ResetEngine();
            var voice = Receiver();
            voice.StreamingPlayer.ClipPlaybackSec = clipSec;
            // A zero-second clip or a 44100 Hz rate each makes SetPlaybackSettings return false.
            Assert.False(voice.StreamingPlayer.SetPlaybackSettings(1, rate));
        }
    }
}
