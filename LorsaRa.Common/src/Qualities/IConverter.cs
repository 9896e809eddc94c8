namespace LorsaRa.Common.Qualities
{
    /// <summary>
    /// Converts a value of quality X to another value of quality Y.
    /// Qualities do not necessarily need to be of the same type.
    /// </summary>
    /// <typeparam name="T">Type of the value.</typeparam>
    public interface IConverter<T>
    {
        /// <summary>
        /// Checks if this converter can convert one quality to another.
        /// </summary>
        /// <param name="source">The quality to convert from.</param>
        /// <param name="target">The quality to convert to.</param>
        /// <returns>True if this converter supports the conversion; false otherwise.</returns>
        bool CanConvert(IQuality source, IQuality target);

        /// <summary>
        /// Converts a value from one quality to another.
        /// </summary>
        /// <param name="value">The value to convert.</param>
        /// <param name="source">The quality of the original value.</param>
        /// <param name="target">The quality to convert to.</param>
        /// <returns>The converted value as it corresponds to the target quality.</returns>
        T Convert(T value, IQuality source, IQuality target);
    }

    /// <summary>
    /// Converts a value of quality X to another value of quality Y.
    /// Qualities do not necessarily need to be of the same type.
    /// </summary>
    /// <typeparam name="T">Type of the value.</typeparam>
    public interface IDirectConverter<T> : IConverter<T>
    {
        /// <summary>
        /// Quality of the original value.
        /// </summary>
        IQuality Source { get; }

        /// <summary>
        /// Quality of the converted value.
        /// </summary>
        IQuality Target { get; }

        /// <summary>
        /// Gets of not this is a bidirectional converter from source to target, and viceversa.
        /// </summary>
        bool Bidirectional { get; }

        /// <summary>
        /// Converts a value from one quality to another.
        /// </summary>
        /// <param name="direct">True if from source to target; false if from target to source.</param>
        T Convert(T value, bool direct = true);
    }
}
