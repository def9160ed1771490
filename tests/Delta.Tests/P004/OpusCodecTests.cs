/*
 * Encodes a 440 Hz test tone with the POpusCodec encoder and decodes it again, checking the frame
 * length and how the decoder counts sequence numbers it never saw. Each test builds its own
 * encoder and decoder, so the skipped count never carries from one test to the next. The packet
 * helper takes a sample offset, so consecutive packets continue one unbroken tone.
 */
using System;
using POpusCodec;
using POpusCodec.Enums;
using Xunit;

namespace Delta.Tests.P004
{
    // The voice engine's codec: one 40 ms frame at 24 kHz per packet (960 samples), sequence numbers per sender.
    public class OpusCodecTests
    {
        const int Frame = 960;

        static byte[] Packet(OpusEncoder encoder, int offset)
        {
            var pcm = new short[Frame];
            // The sine is fed sample index offset + i, so offset 960 starts where the first packet
            // ended; amplitude 8000 of a possible 32767 keeps the tone well clear of clipping.
            for (int i = 0; i < Frame; i++) pcm[i] = (short)(8000 * Math.Sin(2 * Math.PI * 440 * (offset + i) / 24000.0));
            return encoder.Encode(pcm);
        }

        static OpusEncoder Encoder()
        {
            return new OpusEncoder(SamplingRate.Sampling24000, Channels.Mono, 20000, OpusApplicationType.Voip, Delay.Delay40ms);
        }

        [Fact]
        public void Frame_round_trips_to_one_frame_of_samples()
        {
            var decoder = new OpusDecoder(SamplingRate.Sampling24000, Channels.Mono);
            float[] samples = decoder.DecodePacketFloat(Packet(Encoder(), 0), 1);
            Assert.Equal(Frame, samples.Length);
            // One sample above 0.01 is enough to rule out a decoder that hands back a frame of
            // silence.
            Assert.Contains(samples, s => Math.Abs(s) > 0.01f);
        }

        [Theory]
        [InlineData(true, 2 * Frame)]
        [InlineData(false, Frame)]
        public void Skipped_sequence_numbers_are_counted_and_concealed_when_asked(bool repeat, int expectedLength)
        {
            var encoder = Encoder();
            var decoder = new OpusDecoder(SamplingRate.Sampling24000, Channels.Mono) { enableRepeatOnPacketLoss = repeat };
            decoder.DecodePacketFloat(Packet(encoder, 0), 65534);
            float[] samples = decoder.DecodePacketFloat(Packet(encoder, Frame), 2);   // 65535, 0 and 1 lost across the wrap
            // Going from 65534 to 2 skips 65535, 0 and 1, so a count of 3 shows the gap is
            // measured modulo 65536.
            Assert.Equal(3, decoder.seqnumSkippedCount);
            Assert.Equal(expectedLength, samples.Length);
        }

        [Fact]
        public void Late_packets_and_a_reset_count_no_loss()
        {
            var encoder = Encoder();
            var decoder = new OpusDecoder(SamplingRate.Sampling24000, Channels.Mono);
            decoder.DecodePacketFloat(Packet(encoder, 0), 10);
            // Sequence 8 arrives after 10, so it is older than the last packet and adds nothing to
            // the skipped count.
            decoder.DecodePacketFloat(Packet(encoder, Frame), 8);
            decoder.ResetState();
            // After ResetState the jump from 8 to 40 is not counted either, as the final assert of
            // 0 shows.
            decoder.DecodePacketFloat(Packet(encoder, 2 * Frame), 40);
            Assert.Equal(0, decoder.seqnumSkippedCount);
        }
    }
}
