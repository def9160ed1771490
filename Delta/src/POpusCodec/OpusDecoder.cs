using POpusCodec.Enums;

namespace POpusCodec
{
    /// <summary>
    /// Opus decoder of one voice stream (Concentus does the decoding). Packets come with the
    /// sender's 16-bit sequence number; the numbers skipped between two packets are counted, and
    /// when enableRepeatOnPacketLoss is set one concealment frame stands in for the lost audio.
    /// An empty packet, and each frame of no bytes in a packet (what the sender's DTX sends for
    /// silence), is a lost frame that the codec's concealment fills, as Opus decodes it.
    /// </summary>
    public class OpusDecoder
    {
        readonly Concentus.Structs.OpusDecoder decoder;
        readonly int channels;
        readonly int sampleRate;
        // Longest Opus packet: 120 ms.
        readonly float[] frameBuffer;
        bool hasLastSeqnum;
        ushort lastSeqnum;
        int lastFrameSize;

        public int seqnumSkippedCount;
        public bool enableRepeatOnPacketLoss;

        public OpusDecoder(SamplingRate samplingRate, Channels channels)
        {
            this.channels = (int)channels;
            sampleRate = (int)samplingRate;
            decoder = new Concentus.Structs.OpusDecoder((int)samplingRate, this.channels);
            frameBuffer = new float[(int)samplingRate * 120 / 1000 * this.channels];
        }

        public void ResetState()
        {
            decoder.ResetState();
            hasLastSeqnum = false;
            lastFrameSize = 0;
        }

        public float[] DecodePacketFloat(byte[] packet, ushort seqnum)
        {
            float[] concealed = null;
            if (hasLastSeqnum)
            {
                ushort step = (ushort)(seqnum - lastSeqnum);
                // A step of 1 is the next packet; a step past half the range is a late one.
                if (step > 1 && step < 0x8000)
                {
                    seqnumSkippedCount += step - 1;
                    if (enableRepeatOnPacketLoss && lastFrameSize > 0)
                    {
                        concealed = DecodeFrame(null, 0, lastFrameSize);
                    }
                }
            }
            hasLastSeqnum = true;
            lastSeqnum = seqnum;

            float[] samples = DecodePacket(packet);
            if (samples.Length > 0)
            {
                lastFrameSize = samples.Length / channels;
            }
            if (concealed == null)
            {
                return samples;
            }
            float[] joined = new float[concealed.Length + samples.Length];
            concealed.CopyTo(joined, 0);
            samples.CopyTo(joined, concealed.Length);
            return joined;
        }

        // Concentus throws on a frame of no bytes, so the packet is decoded frame by frame, each
        // one as a packet of its own (the TOC byte with the one-frame code), and an empty frame,
        // or an empty packet, goes to concealment for its length.
        float[] DecodePacket(byte[] packet)
        {
            if (packet == null || packet.Length == 0)
            {
                return lastFrameSize > 0 ? DecodeFrame(null, 0, lastFrameSize) : new float[0];
            }
            var info = Concentus.Structs.OpusPacketInfo.ParseOpusPacket(packet, 0, packet.Length);
            int frameSize = info.NumSamplesPerFrame(sampleRate);
            var samples = new System.Collections.Generic.List<float>();
            foreach (byte[] frame in info.Frames)
            {
                if (frame.Length == 0)
                {
                    samples.AddRange(DecodeFrame(null, 0, frameSize));
                    continue;
                }
                byte[] single = new byte[frame.Length + 1];
                single[0] = (byte)(info.TOCByte & 0xfc);
                frame.CopyTo(single, 1);
                samples.AddRange(DecodeFrame(single, single.Length, frameSize));
            }
            return samples.ToArray();
        }

        // A null packet asks Opus for packet-loss concealment of frameSize samples.
        float[] DecodeFrame(byte[] packet, int length, int frameSize)
        {
            int decoded = decoder.Decode(packet, 0, length, frameBuffer, 0, frameSize, false) * channels;
            float[] samples = new float[decoded];
            System.Array.Copy(frameBuffer, samples, decoded);
            return samples;
        }
    }
}
