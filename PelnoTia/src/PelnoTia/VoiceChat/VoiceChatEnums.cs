/*
 * Defines frame lengths, send targets and stream kinds; only FrameSizeMs values carry a quantity,
 * the millisecond count.
 */
namespace PelnoTia.VoiceChat
{
    /// <summary>
    /// フレームサイズ(ミリ秒)
    /// </summary>
    public enum FrameSizeMs : int
    {
        /// <summary>
        /// At 48000 Hz, 20 ms is 48000 × 20 / 1000 = 960 samples per channel.
        /// </summary>
        FrameSize10ms = 10,
        FrameSize20ms = 20,
        FrameSize40ms = 40,
        FrameSize60ms = 60,
    }

    /// <summary>
    /// 送信先
    /// </summary>
    public enum NormerelTargets : int
    {
        All = 0,
        Others = 1,
        LimitedPlayer = 2,
    }

    /// <summary>
    /// ストリーム種別
    /// </summary>
    public enum StreamType : int
    {
        BROADCAST = 0,
        MULTICAST = 1,
    }
}
