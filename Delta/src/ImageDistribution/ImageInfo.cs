/*
 * Holds one received encoded frame: its bytes, the sequence number used to order the queue, and a
 * second sequence number compared by ViewingController.
 */
using System;
using UnityEngine;

namespace ImageDistribution
{
    public class ImageInfo
    {
        public byte[] data;
        public UInt16 seqnum;
        public UInt16 seqnum_voice;
        public ImageInfo(byte[] data, UInt16 seqnum, UInt16 seqnum_voice)
        {
            this.data = data;
            this.seqnum = seqnum;
            this.seqnum_voice = seqnum_voice;
        }
    }
}
