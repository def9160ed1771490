/*
 * Bandwidth codes starting at 1101, each one higher, so Fullband is 1105.
 */
namespace POpusCodec.Enums
{
    public enum Bandwidth
    {
        Narrowband=1101,
        Mediumband,
        Wideband,
        SuperWideband,
        Fullband
    }
}
