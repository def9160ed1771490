/*
 * Declares int-backed enums for the Opus codec. Some hold libopus constants (application, request
 * codes, special values, bandwidth, errors, signal type) and keep the exact numbers libopus
 * defines. The others are this library's own presets and modes, numbered as simple indices from
 * zero.
 */
namespace PelnoTia.VoiceChat.Codec.Opus
{
    /// <summary>
    /// アプリケーション
    /// </summary>
    public enum Application : int
    {
        /// <summary>
        /// libopus application codes; 2050 is not used, so the three values are not consecutive.
        /// </summary>
        VoIP = 2048,
        Audio = 2049,
        Restricted_LowDelay = 2051,
    }

    /// <summary>
    /// コントロール種類
    /// </summary>
    public enum CTLs : int
    {
        /// <summary>
        /// Request codes for libopus ctl calls. Every SET code here is even and every GET code odd,
        /// a SET and GET pair usually differs by one, and some numbers between 4000 and 4045 are
        /// absent.
        /// </summary>
        OPUS_SET_APPLICATION_REQUEST = 4000,
        OPUS_GET_APPLICATION_REQUEST = 4001,
        OPUS_SET_BITRATE_REQUEST = 4002,
        OPUS_GET_BITRATE_REQUEST = 4003,
        OPUS_SET_MAX_BANDWIDTH_REQUEST = 4004,
        OPUS_GET_MAX_BANDWIDTH_REQUEST = 4005,
        OPUS_SET_VBR_REQUEST = 4006,
        OPUS_GET_VBR_REQUEST = 4007,
        OPUS_SET_BANDWIDTH_REQUEST = 4008,
        OPUS_GET_BANDWIDTH_REQUEST = 4009,
        OPUS_SET_COMPLEXITY_REQUEST = 4010,
        OPUS_GET_COMPLEXITY_REQUEST = 4011,
        OPUS_SET_INBAND_FEC_REQUEST = 4012,
        OPUS_GET_INBAND_FEC_REQUEST = 4013,
        OPUS_SET_PACKET_LOSS_PERC_REQUEST = 4014,
        OPUS_GET_PACKET_LOSS_PERC_REQUEST = 4015,
        OPUS_SET_DTX_REQUEST = 4016,
        OPUS_GET_DTX_REQUEST = 4017,
        OPUS_SET_VBR_CONSTRAINT_REQUEST = 4020,
        OPUS_GET_VBR_CONSTRAINT_REQUEST = 4021,
        OPUS_SET_FORCE_CHANNELS_REQUEST = 4022,
        OPUS_GET_FORCE_CHANNELS_REQUEST = 4023,
        OPUS_SET_SIGNAL_REQUEST = 4024,
        OPUS_GET_SIGNAL_REQUEST = 4025,
        OPUS_GET_LOOKAHEAD_REQUEST = 4027,
        OPUS_RESET_STATE = 4028,
        OPUS_GET_SAMPLE_RATE_REQUEST = 4029,
        OPUS_GET_FINAL_RANGE_REQUEST = 4031,
        OPUS_GET_PITCH_REQUEST = 4033,
        OPUS_SET_GAIN_REQUEST = 4034,
        OPUS_GET_GAIN_REQUEST = 4045,
        OPUS_SET_LSB_DEPTH_REQUEST = 4036,
        OPUS_GET_LSB_DEPTH_REQUEST = 4037,
        OPUS_GET_LAST_PACKET_DURATION_REQUEST = 4039,
        OPUS_SET_EXPERT_FRAME_DURATION_REQUEST = 4040,
        OPUS_GET_EXPERT_FRAME_DURATION_REQUEST = 4041,
        OPUS_SET_PREDICTION_DISABLED_REQUEST = 4042,
        OPUS_GET_PREDICTION_DISABLED_REQUEST = 4043,
    }

    /// <summary>
    /// 圧縮ビットレートのプリセット
    /// </summary>
    public enum CompressedBitRatePreset : int
    {
        /// <summary>
        /// Ordinal presets from 0 to 5, not bitrates; Free is the last index.
        /// </summary>
        MusicHigh = 0,
        MusicMidium = 1,
        MusicLow = 2,
        VoipHigh = 3,
        VoipLow = 4,
        Free = 5,
    }

    /// <summary>
    /// デコード時サンプリング周波数のプリセット
    /// </summary>
    public enum DecodeSamplingRatePreset : int
    {
        /// <summary>
        /// An index into five decode rates, not the rate in hertz: Preset_24000Hz is 1, not 24000.
        /// </summary>
        Preset_48000Hz = 0,
        Preset_24000Hz = 1,
        Preset_16000Hz = 2,
        Preset_12000Hz = 3,
        Preset_8000Hz = 4,
    }

    /// <summary>
    /// エンコーダ設定値
    /// </summary>
    public enum EncCtlValue : int
    {
        /// <summary>
        /// Special arguments for libopus requests: -1000 lets the codec choose the value, and -1
        /// asks for the highest bitrate.
        /// </summary>
        Opus_Auto = -1000,
        Opus_Bitrate_Max = -1,
    }

    /// <summary>
    /// エンコードモード
    /// </summary>
    public enum EncodeMode : int
    {
        /// <summary>
        /// Ordinals 0 to 2 of this library, not libopus codes.
        /// </summary>
        CBR = 0,
        VBR = 1,
        CONSTRAINED_VBR = 2,
    }

    /// <summary>
    /// 帯域幅
    /// </summary>
    public enum OpusBandwidth : int
    {
        /// <summary>
        /// libopus bandwidth codes, consecutive from 1101 for narrowband to 1105 for fullband.
        /// </summary>
        NarrowBand = 1101,
        MediumBand = 1102,
        WideBand = 1103,
        SuperWideBand = 1104,
        FullBand = 1105,
    }

    /// <summary>
    /// エラー
    /// </summary>
    public enum OpusError : int
    {
        /// <summary>
        /// libopus return codes: zero is success and each failure is negative, so any result below
        /// zero signals an error.
        /// </summary>
        Ok = 0,
        BadArg = -1,
        BufferTooSmall = -2,
        InternalError = -3,
        InvalidPacket = -4,
        Unimplemented = -5,
        InvalidState = -6,
        AllocFail = -7,
    }

    /// <summary>
    /// 信号種別
    /// </summary>
    public enum OpusSignal : int
    {
        Voice = 3001,
        Music = 3002,
    }

    /// <summary>
    /// サンプリング周波数のプリセット
    /// </summary>
    public enum SampligRatePreset : int
    {
        /// <summary>
        /// Ordinal indices 0 to 6, numbered apart from DecodeSamplingRatePreset, so the same number
        /// means different presets in the two enums.
        /// </summary>
        Full = 0,
        SuperWide = 1,
        Wide = 2,
        Medium = 3,
        Narrow = 4,
        SuperNarrow = 5,
        Free = 6,
    }
}
