/*
 * Negates bool values in both binding directions with the same logic. Any other value, including
 * null, passes through unchanged.
 */
using System;
using System.Windows.Data;

namespace LorsaRa.Common.WPF.Converters
{
    /// <summary>
    /// Represents a convertor, that converts boolean objects by invert.
    /// </summary>
    public class BoolInvertConverter : IValueConverter
    {
        #region Public

        /// <summary>
        /// A boxed true becomes false and false becomes true. A string such as "true" is not a bool
        /// and is returned as it is.
        /// </summary>
        public object? Convert(object? value, Type targetType, object? parameter, System.Globalization.CultureInfo culture)
        {
            // Convert
            return (value is bool) ?
                !(bool)value: 
                value;
        }

        /// <summary>
        /// Mirrors Convert, so a two-way binding gets the source value back.
        /// </summary>
        public object? ConvertBack(object? value, Type targetType, object? parameter, System.Globalization.CultureInfo culture)
        {
            // Convert
            return (value is bool) ?
                !(bool)value :
                value;
        }

        #endregion
        #region Static

        /// <summary>
        /// Singleton instance.
        /// </summary>
        public static readonly BoolInvertConverter Instance = new BoolInvertConverter();

        #endregion
    }
}
