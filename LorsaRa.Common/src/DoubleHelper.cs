/*
 * Extension helpers for double values: rounding through an invariant-culture text round trip,
 * clamping negatives, and tolerance-based comparison.
 */
using System;
using System.Globalization;

namespace LorsaRa.Common
{
    public static class DoubleHelper
    {
        public static double RoundToPrecision(this double value)
        {
            return double.Parse(value.ToString(CultureInfo.InvariantCulture), CultureInfo.InvariantCulture);
        }
        
        public static double RoundToPrecision(this double value, byte precision)
        {
            // The "g" format keeps precision significant digits, so 123.456 with precision 3
            // becomes "123" and parses back to 123. Precision 0 gives "g0", which means the
            // default precision.
            return double.Parse(value.ToString("g" + precision, CultureInfo.InvariantCulture), CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// NaN and negative zero come back unchanged, because neither compares below 0.
        /// </summary>
        public static double NegativeToZero(this double value)
        {
            if (value < 0)
            {
                value = 0;
            }

            return value;
        }

        /// <summary>
        /// True when the two values differ by no more than precision, both ends included.
        /// </summary>
        public static bool Equal(this double value1, double value2, double precision = 1e-9)
        {
            // For example, 0.1 + 0.2 and 0.3 differ by about 5.6e-17, so they count as equal under
            // the default 1e-9.
            return (value1 - value2).Equal0(precision);
        }

        public static bool Equal0(this double value, double tolerance)
        {
            // A NaN value never matches, since every comparison with NaN is false.
            return Math.Abs(value) <= tolerance;
        }

        public static bool Equal0Safe(this double value, double tolerance)
        {
            return Math.Abs(value) <= tolerance;
        }
    }
}
