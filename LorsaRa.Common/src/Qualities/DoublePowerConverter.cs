using System;

namespace LorsaRa.Common.Qualities
{
    /// <summary>
    /// Power converter with double values.
    /// </summary>
    public class DoublePowerConverter
        : Power<double>.Converter
    {
        #region Protected Overrides

        /// <summary>
        /// Creates a linear converter.
        /// </summary>
        /// <param name="source">The source quality.</param>
        /// <param name="target">The target quality.</param>
        /// <param name="multiplier">The multiplier for linear conversion.</param>
        /// <returns>NBer compatible converter.</returns>
        protected override IConverter<double> CreateConverter(IQuality source, IQuality target, double multiplier)
        {
            // A NaN multiplier gives null rather than a converter.
            return Helper.MultiplierConverter(multiplier, source, target);
        }

        /// <summary>
        /// Calculate power.
        /// </summary>
        /// <param name="value">Value.</param>
        /// <param name="power">Power.</param>
        /// <returns>First value of power second value.</returns>
        protected override double Power(double value, double power)
        {
            // Math.Pow with a negative base and a fractional power returns NaN.
            return Math.Pow(value, power);
        }

        /// <summary>
        /// Divide first by value.
        /// </summary>
        /// <param name="v1">Value 1.</param>
        /// <param name="v2">Value 2.</param>
        /// <returns>Division.</returns>
        protected override double Divide(double v1, double v2)
        {
            // For doubles, a zero divisor gives infinity or NaN, not an exception.
            return v1 / v2;
        }

        #endregion

        #region Construction / Destruction

        /// <summary>
        /// Constructor.
        /// </summary>
        protected DoublePowerConverter()
        {
        }

        #endregion

        #region Public Static Instance

        /// <summary>
        /// The single instance.
        /// </summary>
        public static DoublePowerConverter Instance = new DoublePowerConverter();

        #endregion
    }
}
