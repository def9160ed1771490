using System;
using PelnoTia.VoiceChat;
using PelnoTia.VoiceChat.Codec.Opus;
using UnityEngine;
using UnityEngine.StandIn;

namespace Delta.Tests.P005
{
    // the network side of a voice (in the program, 004's room code)
    class Target : IVoiceTarget
    {
        /// <summary>
        /// In these tests, local voices record and send, and remote ones receive and play.
        /// </summary>
        public bool IsLocal { get; set; }
        public NormerelPlayer TargetPlayer { get; set; }
    }

    static class VoiceFixture
    {
        public static void ResetEngine()
        {
            EngineLoop.Reset();
            Microphone.StandInSetDevices("Mic");
            // One device named Mic is installed and recording is ended, so no test starts with a
            // recording left running.
            Microphone.End(null);
        }

        public static NormerelVoice Voice(bool local, int id)
        {
            var voice = new GameObject("voice" + id).AddComponent<NormerelVoice>();
            voice.VoiceTarget = new Target { IsLocal = local, TargetPlayer = new NormerelPlayer { ID = id } };
            return voice;
        }

        public static float[] Sine(int count, int start, int rate)
        {
            var s = new float[count];
            // start is the absolute sample index, so consecutive calls join without a phase jump.
            for (int i = 0; i < count; i++) s[i] = 0.5f * (float)Math.Sin(2 * Math.PI * 440 * (start + i) / rate);
            return s;
        }

        public static float Rms(float[] s, int from, int to)
        {
            double sum = 0;
            for (int i = from; i < to; i++) sum += s[i] * s[i];
            // Averages over [from, to); equal bounds give 0 / 0, which is NaN in double
            // arithmetic.
            return (float)Math.Sqrt(sum / (to - from));
        }

        // one Opus packet per frame of a 440 Hz sine, mono
        public static byte[][] Packets(int count, int rate, int frameMs, PelnoTia.VoiceChat.Codec.Opus.Application app)
        {
            var enc = new OpusCodecEncoder();
            enc.Initialize(1, rate, 16, 64000, (int)OpusBandwidth.FullBand, frameMs, rate, app, OpusSignal.Music, EncodeMode.VBR, 10);
            // Samples per frame, e.g. 16000 × 40 / 1000 = 640; one encoder encodes every frame in
            // order.
            int frame = rate * frameMs / 1000;
            var packets = new byte[count][];
            for (int i = 0; i < count; i++) packets[i] = enc.Encode(Sine(frame, i * frame, rate), out _);
            return packets;
        }

        public static object[] Header(uint index, int rate)
        {
            // index is the sequence number the receive tests vary; the other values stay fixed.
            return new object[] { (ushort)0x1100, index, rate, (byte)1 };
        }
    }
}
