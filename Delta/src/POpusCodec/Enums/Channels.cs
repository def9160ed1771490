/*
 * Channel counts, where each member's value equals its number of channels.
 */
namespace POpusCodec.Enums
{
    public enum Channels
    {
        Mono = 1,
        Stereo = 2
    }
}
