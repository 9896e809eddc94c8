using System;

namespace LorsaRa.Common.Colors
{
    /// <summary>
    /// Abstracts a color component.
    /// </summary>
    public interface IColorComponent
    {
        /// <summary>
        /// Gets the component's name.
        /// </summary>
        string Name { get; }

        /// <summary>
        /// Gets the component's description.
        /// </summary>
        string Description { get; }

        /// <summary>
        /// Gets the component's value type.
        /// </summary>
        Type ValueType { get; }

        /// <summary>
        /// Gets the component's minimum possible value.
        /// If no minimum this is set to <b>null</b>.
        /// </summary>
        object MinValue { get; }

        /// <summary>
        /// Gets the component's maximum possible value.
        /// If no maximum this is set to <b>null</b>.
        /// </summary>
        object MaxValue { get; }

        /// <summary>
        /// Gets the component's recommended minimum value.
        /// If none this is set to <b>null</b>.
        /// </summary>
        object RecommendedMinValue { get; }

        /// <summary>
        /// Gets the component's recommended maximum value.
        /// If none this is set to <b>null</b>.
        /// </summary>
        object RecommendedMaxValue { get; }

        /// <summary>
        /// Gets the component's recommended amount of decimals.
        /// </summary>
        byte RecommendedDecimals { get; }

        /// <summary>
        /// Validates the component's value.
        /// </summary>
        /// <param name="value">The value to check.</param>
        void ValidateValue(object value);

        /// <summary>
        /// Fixes the value to keep it inside the range.
        /// </summary>
        /// <param name="value">The value to fix.</param>
        void FixValue(ref object value, ColorConversionOutOfRangeModes mode);

        /// <summary>
        /// Fixes the value to keep it inside the range.
        /// </summary>
        /// <param name="value">The value to fix.</param>
        void FixAndValidateValue(ref object value, ColorConversionOutOfRangeModes mode);
    }
}
