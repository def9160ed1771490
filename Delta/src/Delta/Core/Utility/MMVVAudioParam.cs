/*
 * Holds the voice chat audio settings as plain public fields: the two distances start at 6 and 4,
 * and the rest start at the voice engine's defaults.
 */
using mmvv;

namespace Delta.Core.Utility
{
    /// <summary>
    /// ボイスチャットのオーディオ設定 (MMVVServiceManager がログイン時にエンジンへ反映する)
    /// </summary>
    public class MMVVAudioParam
    {
        public float audibleDistance = 6.0f;
        public float conversationalDistance = 4.0f;
        public int micFrequency = MMVVEngine.Default_MicFrequency;
        public POpusCodec.Enums.Delay opusDelay = MMVVEngine.Default_OpusDelay;
        public POpusCodec.Enums.SamplingRate samplingRate = MMVVEngine.Default_SamplingRate;
    }
}
