using System.Globalization;
using System.Threading;
using DrataFen.Extensions;
using Xunit;

namespace DrataFen.Tests
{
    public class ByteExtensionTests
    {
        [Theory]
        [InlineData(500L, 0, "500B")]
        [InlineData(1536L, 0, "2Kb")]
        [InlineData(2560L, 0, "2Kb")]
        [InlineData(1572864L, 1, "1.5Mb")]
        [InlineData(5368709120L, 0, "5Gb")]
        [InlineData(3298534883328L, 0, "3Tb")]
        [InlineData(-2048L, 0, "-2048B")]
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

        [Theory]
        [InlineData(1572864L, 1.5)]
        [InlineData(10485760L, 10)]
        [InlineData(1000000L, 0.95)]
        [InlineData(0L, 0)]
        public void ToMb_rounds_to_two_decimals(long bytes, double expected)
        {
            Assert.Equal(expected, bytes.ToMb());
        }
    }
}
