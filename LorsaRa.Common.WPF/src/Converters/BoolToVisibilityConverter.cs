/*
 * Maps true to Visible and false to a non-visible state chosen by the converter parameter, and
 * maps only Visible back to true.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace LorsaRa.Common.WPF.Converters
{
    /// <summary>
    /// Represents a convertor, that converts boolean objects to visibility property objects.
    /// </summary>
    public class BoolToVisibilityConverter : IValueConverter
    {
        #region Public

        /// <summary>
        /// The value must be a bool, because it is cast without a check.
        /// </summary>
        public object? Convert(object? value, Type targetType, object? parameter, System.Globalization.CultureInfo culture)
        {
            // If visible
            if ((bool)value)
            {
                return Visibility.Visible;
            }

            // Collapsed or hidden
            if ((parameter is Visibility) && (Visibility)parameter == Visibility.Hidden)
            {
                // Only a parameter that is a Visibility value of Hidden keeps the layout space. A
                // plain string "Hidden" set as ConverterParameter in XAML is not a Visibility, so
                // it falls through to Collapsed.
                return Visibility.Hidden;
            }
            else
            {
                return Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Both Hidden and Collapsed map back to false. The value must be a Visibility.
        /// </summary>
        public object? ConvertBack(object? value, Type targetType, object? parameter, System.Globalization.CultureInfo culture)
        {
            // Convert back
            return (Visibility)value == Visibility.Visible;
        }

        #endregion
        #region Static

        /// <summary>
        /// Singleton instance.
        /// </summary>
        public static readonly BoolToVisibilityConverter Instance = new BoolToVisibilityConverter();

        #endregion
    }
}
