using System;

namespace LorsaRa.Common.Qualities
{
    /// <summary>
    /// Converter to convert using multiplier and shift values.
    /// Register it in a ConverterProvider.
    /// </summary>
    public class DoubleLinearConverter
        : LinearConverter<double>
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        public DoubleLinearConverter(IQuality source, IQuality target, double multiplier = 1f, double shift = 0f)
            : base(source, target, multiplier, shift)
        {
        }

        /// <summary>
        /// Converts a value from/to a physical quality.
        /// </summary>
        /// <param name="value">The value to convert.</param>
        /// <param name="direct">
        /// True: from source quality to target quality.
        /// False: from target quality to source quality.
        /// </param>
        /// <returns>Converted value.</returns>
        protected override double DoConvert(double value, bool direct)
        {
            // Direct is y = x·m + s and inverse is x = (y − s)/m; for example, m = 2 and s = 3 map
            // 5 to 13 and 13 back to 5.
            if (direct)
                return value * Multiplier + Shift;
            // Multiplier can never be zero because the LinearConverter setter rejects it, so this
            // division is always defined.
            return (value - Shift) / Multiplier;
        }
    }
}
