namespace LorsaRa.Common.Qualities
{
    /// <summary>
    /// Converter to difference quality with double values.
    /// </summary>
    public class DoubleDifferenceConverter
        : Difference<double>.Converter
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
            // A NaN multiplier yields null instead of a converter, as MultiplierConverter returns
            // null for NaN.
            return Helper.MultiplierConverter(multiplier, source, target);
        }

        /// <summary>
        /// Substract second from first value.
        /// </summary>
        /// <param name="v1">Value 1.</param>
        /// <param name="v2">Value 2.</param>
        /// <returns>Substraction.</returns>
        protected override double Minus(double v1, double v2)
        {
            // The order matters: v2 is subtracted from v1, so swapping the arguments flips the
            // sign of the difference.
            return v1 - v2;
        }

        /// <summary>
        /// Divide first by value.
        /// </summary>
        /// <param name="v1">Value 1.</param>
        /// <param name="v2">Value 2.</param>
        /// <returns>Division.</returns>
        protected override double Divide(double v1, double v2)
        {
            // For doubles, a zero divisor gives infinity or NaN rather than throwing.
            return v1 / v2;
        }

        #endregion

        #region Construction / Destruction

        /// <summary>
        /// Constructor.
        /// </summary>
        protected DoubleDifferenceConverter()
        {
        }

        #endregion

        #region Public Static Instance

        /// <summary>
        /// The single instance.
        /// </summary>
        public static DoubleDifferenceConverter Instance = new DoubleDifferenceConverter();

        #endregion
    }
}
