using System;
using POpusCodec.Enums;

namespace POpusCodec
{
    /// <summary>
    /// Opus encoder of one voice stream (Concentus does the coding). Each call to Encode takes one
    /// frame of 16-bit samples, interleaved when there are two channels, and returns one packet.
    /// </summary>
    public class OpusEncoder
    {
        // Largest packet Opus recommends for one frame.
        const int MaxPacketBytes = 4000;

        readonly Concentus.Structs.OpusEncoder encoder;
        readonly int channels;
        readonly byte[] packetBuffer = new byte[MaxPacketBytes];

        public OpusEncoder(SamplingRate samplingRate, Channels channels, int bitrate, OpusApplicationType applicationType, Delay delay)
        {
            this.channels = (int)channels;
            encoder = new Concentus.Structs.OpusEncoder((int)samplingRate, this.channels, (Concentus.Enums.OpusApplication)applicationType);
            encoder.Bitrate = bitrate;
            // The frame length (delay) is set by the caller through the length of each frame it encodes.
        }

        /// <summary>
        /// Discontinuous transmission: silent frames are sent as tiny packets.
        /// </summary>
        public bool DtxEnabled
        {
            get { return encoder.UseDTX; }
            set { encoder.UseDTX = value; }
        }

        public byte[] Encode(short[] pcm)
        {
            int length = encoder.Encode(pcm, 0, pcm.Length / channels, packetBuffer, 0, packetBuffer.Length);
            byte[] packet = new byte[length];
            Array.Copy(packetBuffer, packet, length);
            return packet;
        }
    }
}
