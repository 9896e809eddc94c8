using System;

namespace LorsaRa.Common.Qualities
{
    /// <summary>
    /// Converter implementation that just copies the value from source to target.
    /// </summary>
    public sealed class IdentityConverter<T>
        : Converter<T>
    {
        /// <summary>
        /// Instance.
        /// </summary>
        public static readonly IdentityConverter<T> Instance = new IdentityConverter<T>();

        IdentityConverter()
        {
        }

        /// <summary>
        /// Determines whether this converter can convert a quality (multi) quality to another one.
        /// It can convert from/to the same quality.
        /// </summary>
        /// <param name="source">Source.</param>
        /// <param name="target">Target.</param>
        /// <returns>True, if the conversion is supported.</returns>
        protected override bool DoCanConvert(IQuality source, IQuality target)
        {
            // Equals is used here, so equal qualities that are distinct instances also match.
            return source.Equals(target);
        }

        /// <summary>
        /// Converts a value of a quality (multi) quality to another one.
        /// It just copies value from source to target.
        /// </summary>
        /// <param name="value">Quality value.</param>
        /// <param name="source">Souce.</param>
        /// <param name="target">Target.</param>
        /// <returns>Converted value</returns>
        /// <remarks>
        /// The implementing class should implement this method as efficient as
        /// possible, because this is a hot spot. Therefore the converter is
        /// only supporting a target quality if it can convert to it.
        /// The same strategie works for the source quality. Thus, if the converter
        /// supports the conversion it can convert very fast the value.
        /// </remarks>
        protected override T DoConvert(T value, IQuality source, IQuality target)
        {
            // DoCanConvert has already ensured equality, so returning the value unchanged is
            // correct.
            return value;
        }
    }
}
