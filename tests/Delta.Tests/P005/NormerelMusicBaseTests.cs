/*
 * Drives NormerelMusicBase, the 48 kHz music stream, by calling its receive and send hooks
 * directly with Opus packets from VoiceFixture. It then checks the samples written, the IDs sent
 * to and whether the player plays. Each test resets the shared engine and builds a fresh
 * remote-target music object through Music. The Engine collection keeps these tests from running
 * in parallel with others on the same engine loop.
 */
using System.Collections.Generic;
using PelnoTia.VoiceChat;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;
using static Delta.Tests.P005.VoiceFixture;
using OpusApplication = PelnoTia.VoiceChat.Codec.Opus.Application;

namespace Delta.Tests.P005
{
    [Collection("Engine")]
    public class NormerelMusicBaseTests
    {
        /// <summary>
        /// Frame is Rate × 20 ms: 48000 × 20 / 1000 = 960 samples, the frame size every Packets
        /// call here encodes.
        /// </summary>
        const int Rate = 48000, Frame = 960;   // music defaults: 48 kHz, 20 ms frames

        static NormerelMusicBase Music(bool reliable)
        {
            var go = new GameObject("music");
            // The streaming player is added before the music component, so it already exists when
            // that component is added; the tick below lets both run a first frame before any
            // packet arrives.
            go.AddComponent<NormerelStreamingPlayer>();
            var music = go.AddComponent<NormerelMusicBase>();
            music.VoiceTarget = new Target { IsLocal = false, TargetPlayer = new NormerelPlayer { ID = 2 } };
            music.ReliableMode = reliable;
            EngineLoop.Tick(1);
            return music;
        }

        static void Receive(NormerelMusicBase music, byte[][] packets, params uint[] indexes)
        {
            // Each packet is sent with its array index as its sequence index, so a skipped index
            // acts as a lost packet and a smaller index after a larger one acts as a late packet.
            foreach (uint i in indexes) music.OnRecievedVoice(Header(i, Rate), packets[i], packets[i].Length);
        }

        [Fact]
        public void UnreliableStreamFillsLostFramesAndDropsLateOnes()
        {
            ResetEngine();
            var music = Music(false);
            var packets = Packets(10, Rate, 20, OpusApplication.Audio);

            Receive(music, packets, 1, 2);
            Assert.Equal(2 * Frame, music.TotalWriteSample);
            Receive(music, packets, 5);            // 3 and 4 lost: two frames of silence, then 5
            Assert.Equal(5 * Frame, music.TotalWriteSample);
            Receive(music, packets, 4);            // late: dropped
            Assert.Equal(5 * Frame, music.TotalWriteSample);
            Receive(music, packets, 7);            // 6 lost: filled from 7's decode, then 7
            Assert.Equal(7 * Frame, music.TotalWriteSample);
        }

        [Fact]
        public void ReliableStreamPlaysEveryFrameAsItComes()
        {
            ResetEngine();
            var music = Music(true);
            var packets = Packets(10, Rate, 20, OpusApplication.Audio);
            // Here 5 and then the older 4 are each written once with no fill, so three packets
            // give 3 × 960 = 2880 samples.
            Receive(music, packets, 1, 5, 4);
            Assert.Equal(3 * Frame, music.TotalWriteSample);
        }

        public static IEnumerable<object[]> BadPackets()
        {
            yield return new object[] { new object[] { (ushort)0x1000, 1u, Rate, (byte)1 }, null };   // other version
            yield return new object[] { new object[] { (ushort)0x1100, 1u, Rate }, null };             // short header
            yield return new object[] { Header(1, Rate), new byte[0] };                                 // empty
            yield return new object[] { Header(1, Rate), new byte[] { 0xFF } };                         // not Opus
        }

        [Theory]
        [MemberData(nameof(BadPackets))]
        public void BadPacketsPlayNothing(object[] header, byte[] voice)
        {
            ResetEngine();
            var music = Music(true);
            // A null voice is replaced by a valid packet, so the first two cases fail on their
            // header alone.
            voice = voice ?? Packets(1, Rate, 20, OpusApplication.Audio)[0];
            music.OnRecievedVoice(header, voice, voice.Length);
            Assert.Equal(0, music.TotalWriteSample);
        }

        [Fact]
        public void MulticastDebugSendAddsSelfForThatSendOnly()
        {
            ResetEngine();
            var music = Music(true);
            var sent = new List<int[]>();
            music.onSendVoice = (t, to, ids, reliable, encrypt, header, data, size) => sent.Add(ids);
            music.SendStreamType = StreamType.MULTICAST;
            music.SetMulticastTarget(new[] { 3 });

            music.OnSendVoice(true, Header(1, Rate), new byte[] { 1 }, 1);
            music.OnSendVoice(false, Header(2, Rate), new byte[] { 1 }, 1);

            // The debug send appends the music's own target ID 2 after the multicast list; the
            // following normal send has the list alone.
            Assert.Equal(new[] { 3, 2 }, sent[0]);
            Assert.Equal(new[] { 3 }, sent[1]);
            Assert.False(music.DebugMode);
        }

        [Fact]
        public void PauseAndStopHaltPlayback()
        {
            ResetEngine();
            var music = Music(true);
            var packets = Packets(12, Rate, 20, OpusApplication.Audio);
            for (uint i = 0; i < 12; i++) Receive(music, packets, i);
            Assert.True(music.StreamingPlayer.isPlaying);
            music.PauseVoice();
            Assert.False(music.StreamingPlayer.isPlaying);
            // Pausing keeps the count at 12 × 960 = 11520; only StopVoice, after a resume, brings
            // it back to zero.
            Assert.Equal(12 * Frame, music.TotalWriteSample);
            music.PlaybackVoice();
            music.StopVoice();
            Assert.False(music.StreamingPlayer.isPlaying);
            Assert.Equal(0, music.TotalWriteSample);
        }
    }
}
