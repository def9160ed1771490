/*
 * Opus application modes mapped to fixed integer codes 2048, 2049 and 2051.
 */
namespace POpusCodec.Enums
{
    public enum OpusApplicationType
    {
        Voip=2048,
        Audio=2049,
        RestrictedLowDelay=2051
    }
}
