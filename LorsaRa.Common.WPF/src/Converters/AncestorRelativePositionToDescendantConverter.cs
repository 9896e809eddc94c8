using System;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;

namespace LorsaRa.Common.WPF.Converters
{
    /// <summary>
    /// Calculates relative position of the ancestor relative to the descendant.
    /// </summary>
    public class AncestorRelativePositionToDescendantConverter : IMultiValueConverter
    {
        #region Public

        /// <summary>
        /// Converts values.
        /// </summary>
        /// <param name="values"></param>
        /// <param name="targetType"></param>
        /// <param name="parameter">Can be null, (X|Y)</param>
        /// <param name="culture"></param>
        /// <returns></returns>
        public object? Convert(object?[] values, Type targetType, object? parameter, System.Globalization.CultureInfo culture)
        {
            // Verify
            if (values.Count() < 2)
            {
                // Both visuals must be bound; fewer values give null.
                return null;
            }

            // Convert
            var ancestor = values[0] as Visual;
            // Non-visual values, including unset ones, end as null without throwing.
            var descendant = values[1] as Visual;

            // Verify
            if (ancestor.IsNull() || descendant.IsNull())
            {
                return null;
            }

            // Calculate relative position
            var p = descendant.RelativePositionToDescendant(ancestor);
            // Without a string parameter the result is null even when a position exists.
            if (p.HasValue && (parameter is string))
            {
                var param = (string)parameter;
                // X is tested first, so a parameter holding both "X" and "Y" returns X.
                if (param.ToUpper().Contains("X"))
                {
                    return p.Value.X;
                }
                else if (param.ToUpper().Contains("Y"))
                {
                    return p.Value.Y;
                }
                else
                {
                    // Any other string returns the whole point.
                    return p.Value;
                }
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Converts back.
        /// </summary>
        /// <param name="value"></param>
        /// <param name="targetTypes"></param>
        /// <param name="parameter"></param>
        /// <param name="culture"></param>
        /// <returns></returns>
        public object[] ConvertBack(object value, Type[] targetTypes, object? parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        #endregion
        #region Static

        /// <summary>
        /// Singleton instance.
        /// </summary>
        public static AncestorRelativePositionToDescendantConverter Instance = new AncestorRelativePositionToDescendantConverter();

        #endregion
    }
}
