/*
 * Declares values tagged with a quality: read-only and writable access to the quality, conversion
 * of the value to another quality, and setting value and quality together.
 */
using static LorsaRa.Common.Qualities.Constants;

namespace LorsaRa.Common.Qualities
{
    public interface IHaveQuality
    {
        /// <summary>
        /// Gets the quality.
        /// </summary>
        IQuality Quality { get; }
    }

    public interface IHaveQualityWritable : IHaveQuality
    {
        /// <summary>
        /// Sets or gets the quality.
        /// </summary>
        new IQuality Quality { get; set; }
    }

    public interface IQualifiedValue<T> : IValue<T>, IHaveQuality
    {
        /// <summary>
        /// Lets callers test whether a target quality is supported before calling ConvertTo.
        /// </summary>
        bool CanConvertTo(IQuality target);

        T ConvertTo(IQuality target);
    }

    public interface IQualifiedValueWritable<T> : IQualifiedValue<T>, IValueWritable<T>, IHaveQualityWritable
    {
        void Set(T value, IQuality quality);
    }
}
