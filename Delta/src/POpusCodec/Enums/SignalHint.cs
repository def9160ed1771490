/*
 * Signal hint of Voice 3001 or Music 3002, with Auto at -1000.
 */
namespace POpusCodec.Enums
{
    public enum SignalHint
    {
        Auto = -1000,
        Voice = 3001,
        Music = 3002
    }
}
