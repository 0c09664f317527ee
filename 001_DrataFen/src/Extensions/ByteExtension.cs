/*
 * Formats a byte count as text in the largest binary unit (powers of 1024) whose rounded value
 * exceeds one, or converts it to megabytes rounded to two places.
 */
using System;

namespace DrataFen.Extensions
{
    public static class ByteExtension
    {
        private static long OneKb = 1024;
        private static long OneMb = OneKb * OneKb;
        private static long OneGb = OneKb * OneKb * OneKb;
        private static long OneTb = OneKb * OneKb * OneKb * OneKb;

        public static string ToPrettySize(this long value, int decimalPlaces = 0)
        {
            var tb = Math.Round((double)value / OneTb, decimalPlaces);
            var gb = Math.Round((double)value / OneGb, decimalPlaces);
            var mb = Math.Round((double)value / OneMb, decimalPlaces);
            var kb = Math.Round((double)value / OneKb, decimalPlaces);

            // The test is a strict "> 1" after rounding, so exactly 1024 bytes gives kb = 1 and
            // prints "1024B", while 1536 bytes at zero decimals rounds to 2 and prints "2Kb".
            // Negative values always fall through to bytes.
            var size = tb > 1
                       ? $"{tb}Tb"
                       : gb > 1
                       ? $"{gb}Gb"
                       : mb > 1
                       ? $"{mb}Mb"
                       : kb > 1
                       ? $"{kb}Kb"
                       : $"{Math.Round((double)value, decimalPlaces)}B";

            return size;
        }
        public static double ToMb(this long value)
        {
            var mb = Math.Round((double)value / OneMb, 2);
            return mb;
        }
    }
}
