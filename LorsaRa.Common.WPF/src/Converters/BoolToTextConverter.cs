/*
 * Shows a bool as localized text read from resources under the keys "Yes" and "No", and turns that
 * text back into a bool.
 */
using System;
using System.Windows.Data;
using LorsaRa.Common.Collections;

namespace LorsaRa.Common.WPF.Converters
{
    /// <summary>
    /// Represents a convertor, that converts boolean objects to text objects.
    /// </summary>
    public class BoolToTextConverter : IValueConverter
    {
        #region Public

        public object? Convert(object? value, Type targetType, object? parameter, System.Globalization.CultureInfo culture)
        {
            // Convert
            if (!(value is bool))
            {
                // Values that are not bool, null included, pass through, so other content is shown
                // unchanged.
                return value;
            }
            return ((bool)value) ? 
                ResourceValue<string>.GetValue("Yes"):
                ResourceValue<string>.GetValue("No");
        }

        public object? ConvertBack(object? value, Type targetType, object? parameter, System.Globalization.CultureInfo culture)
        {
            // Convert
            if (!(value is string))
            {
                return value;
            }
            // Only an exact, case-sensitive match with the current "Yes" text gives true. Any
            // other string gives false, including a "Yes" text from another culture.
            return ((string)value == ResourceValue<string>.GetValue("Yes")) ? true : false;
        }

        #endregion
        #region Static

        /// <summary>
        /// Singleton instance.
        /// </summary>
        public static BoolToTextConverter Instance = new BoolToTextConverter();

        #endregion
    }
}
