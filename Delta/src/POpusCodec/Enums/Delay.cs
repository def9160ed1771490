/*
 * Durations whose values are twice the milliseconds, for example Delay20ms equals 40.
 */
namespace POpusCodec.Enums
{
   public enum Delay
    {
        Delay2dot5ms=5,
        Delay5ms = 10,
        Delay10ms = 20,
        Delay20ms = 40,
        Delay40ms = 80,
        Delay60ms = 120
    }
}
