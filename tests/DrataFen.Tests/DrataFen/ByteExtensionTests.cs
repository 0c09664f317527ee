/*
 * Checks the size text and the megabyte value that the long extensions produce, running each size
 * check under the invariant culture and restoring the culture afterwards.
 */
using System.Globalization;
using System.Threading;
using DrataFen.Extensions;
using Xunit;

namespace DrataFen.Tests
{
    public class ByteExtensionTests
    {
        /// <summary>
        /// 1536 bytes is 1.5 Kb, which rounds to 2Kb with no decimals.
        /// </summary>
        [Theory]
        [InlineData(500L, 0, "500B")]
        [InlineData(1536L, 0, "2Kb")]
        [InlineData(1572864L, 1, "1.5Mb")]
        [InlineData(5368709120L, 0, "5Gb")]
        [InlineData(3298534883328L, 0, "3Tb")]
        public void ToPrettySize_picks_the_largest_unit_above_one(long bytes, int decimals, string expected)
        {
            var culture = Thread.CurrentThread.CurrentCulture;
            Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
            try
            {
                Assert.Equal(expected, bytes.ToPrettySize(decimals));
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
            }
        }

        [Fact]
        public void ToMb_rounds_to_two_decimals()
        {
            // 1000000 / 1048576 is about 0.9537, which two decimals make 0.95.
            Assert.Equal(0.95, 1000000L.ToMb());
        }
    }
}
