/*
 * Channel override of Mono 1 or Stereo 2, with NoForce as the -1000 sentinel.
 */
namespace POpusCodec.Enums
{
    public enum ForceChannels
    {
        NoForce=-1000,
        Mono = 1,
        Stereo = 2
    }
}
