using POpusCodec.Enums;

namespace POpusCodec
{
    /// <summary>
    /// Opus decoder of one voice stream (Concentus does the decoding). Packets come with the
    /// sender's 16-bit sequence number; the numbers skipped between two packets are counted, and
    /// when enableRepeatOnPacketLoss is set one concealment frame stands in for the lost audio.
    /// </summary>
    public class OpusDecoder
    {
        readonly Concentus.Structs.OpusDecoder decoder;
        readonly int channels;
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

            float[] samples = DecodeFrame(packet, packet.Length, frameBuffer.Length / channels);
            lastFrameSize = samples.Length / channels;
            if (concealed == null)
            {
                return samples;
            }
            float[] joined = new float[concealed.Length + samples.Length];
            concealed.CopyTo(joined, 0);
            samples.CopyTo(joined, concealed.Length);
            return joined;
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
