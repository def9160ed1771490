/*
 * Carries one recording device's fields as a mutable struct; assigning it copies every field.
 */
using System;

namespace PelnoTia.VoiceChat
{
    /// <summary>
    /// 録音デバイス情報
    /// </summary>
    public struct RecordDeviceDesc
    {
        public int id;
        public string name;
        public Guid guid;
        public int record_rate;
        public int speakerMode;
        public int record_channels;
        public uint driverState;
    }
}
