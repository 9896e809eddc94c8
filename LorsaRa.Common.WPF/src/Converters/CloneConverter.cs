using System;
using System.Windows.Data;

namespace LorsaRa.Common.WPF.Converters
{
    /// <summary>
    /// Represents a convertor, that converts any object into its clone.
    /// </summary>
    public class CloneConverter : IValueConverter
    {
        #region Public

        /// <summary>
        /// Gives a copy so that edits in the view do not change the source object; null is the
        /// fallback when no copy is made.
        /// </summary>
        public object? Convert(object? value, Type targetType, object? parameter, System.Globalization.CultureInfo culture)
        {
            // Convert
            return value.CloneOrDefault<object?>(null);
        }

        public object? ConvertBack(object? value, Type targetType, object? parameter, System.Globalization.CultureInfo culture)
        {
            // Not impemented
            throw new NotImplementedException();
        }

        #endregion
        #region Static

        /// <summary>
        /// Singleton instance.
        /// </summary>
        public static readonly CloneConverter Instance = new CloneConverter();

        #endregion
    }
}
