/*
 * Combines several bound values into one bool. By default every value must be true; with the
 * parameter "Or", compared without regard to case, one true value is enough.
 */
using System;
using System.Linq;
using System.Windows.Data;

namespace LorsaRa.Common.WPF.Converters
{
    /// <summary>
    /// Represents a convertor, that converts boolean objects by And op.
    /// </summary>
    public class BoolMultiConverter : IMultiValueConverter
    {
        #region Public

        public object? Convert(object?[] values, Type targetType, object? parameter, System.Globalization.CultureInfo culture)
        {
            // Convert
            if (String.Equals(parameter as string, "Or", StringComparison.OrdinalIgnoreCase))
            {
                // Entries that are not bool, null included, count as false, so they can never make
                // the result true.
                return values.Any(v => (v is bool) && ((bool)v));
            }
            else
            {
                // An empty values array gives true here. Any null or non-bool entry gives false.
                return values.All(v => (v is bool) && ((bool)v));
            }
        }

        public object[] ConvertBack(object? value, Type[] targetTypes, object? parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        #endregion
        #region Static

        /// <summary>
        /// Singleton instance.
        /// </summary>
        public static readonly BoolMultiConverter Instance = new BoolMultiConverter();

        #endregion
    }
}
