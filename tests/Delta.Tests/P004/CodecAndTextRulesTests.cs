/*
 * Checks MrsGen's fixed-offset writes and reads on a byte buffer, and the unit and decimals that
 * DeltaUtility.ToReadableSize picks.
 */
using System.Globalization;
using System.Threading;
using Delta.Core.Utility;
using Xunit;

namespace Delta.Tests.P004
{
    /// <summary>
    /// The record codec that the realtime sync writes and reads (MrsGen), and the size text the download screens show.
    /// </summary>
    public class CodecAndTextRulesTests
    {
        [Fact]
        public void Codec_ValuesAndStringsReadBackAtTheirOffsets_AndAShortBufferWritesNothing()
        {
            // The values sit back to back: the float at bytes 0 to 3, the u64 at 4 to 11, the bool
            // at 12, and the string from 13.
            var buf = new byte[32];
            MrsGen.set_f32(buf, 0, 1.25f);
            MrsGen.set_u64(buf, 4, 0x0102030405060708UL);
            MrsGen.set_bool(buf, 12, true);
            // The last argument caps the bytes used: 9 fits within 19, so both the write and the
            // read return 9.
            Assert.Equal(9u, MrsGen.set_str(buf, 13, "あab", 19));
            Assert.Equal(1.25f, MrsGen.get_f32(buf, 0));
            Assert.Equal(0x0102030405060708UL, MrsGen.get_u64(buf, 4));
            Assert.True(MrsGen.get_bool(buf, 12));
            string s = null;
            Assert.Equal(9u, MrsGen.get_str(buf, 13, ref s, 19));
            Assert.Equal("あab", s);

            // A cap of 8 is below what each string needs, so both calls return 0, and the read
            // leaves s empty.
            Assert.Equal(0u, MrsGen.set_str(buf, 0, "toolong", 8));
            Assert.Equal(0u, MrsGen.get_str(buf, 13, ref s, 8));
            Assert.Equal("", s);
        }

        [Theory]
        [InlineData(0, "0 B")]
        [InlineData(1024, "1024 B")]
        [InlineData(1536, "1.5 KB")]
        [InlineData(3.5 * 1024 * 1024 * 1024 * 1024, "3584 GB")]
        public void SizeText_PicksTheUnitAndShowsAtMostTwoDecimals(double size, string text)
        {
            var culture = Thread.CurrentThread.CurrentCulture;
            // The invariant culture makes the decimal point a dot; the finally restores the
            // thread's culture for other tests.
            Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
            try { Assert.Equal(text, DeltaUtility.ToReadableSize(size)); }
            finally { Thread.CurrentThread.CurrentCulture = culture; }
        }
    }
}
