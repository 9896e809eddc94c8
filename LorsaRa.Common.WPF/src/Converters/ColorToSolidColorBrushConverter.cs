/*
 * Turns a Color into a frozen SolidColorBrush and turns a SolidColorBrush back into a Color. When
 * the input has another type, it falls back to a color named by the string parameter, or returns
 * null if there is no string parameter.
 */
using System;
using System.Windows.Data;
using System.Windows.Media;

namespace LorsaRa.Common.WPF.Converters
{
    /// <summary>
    /// Converts <see cref="System.Windows.Media.Color"/> into <see cref="System.Windows.Media.SolidColorBrush"/> and back.
    /// </summary>
    public class ColorToSolidColorBrushConverter : IValueConverter
    {
        #region Public

        public object? Convert(object? value, Type targetType, object? parameter, System.Globalization.CultureInfo culture)
        {
            // Define
            var solidColorBrushConverter = new BrushConverter();
            // The parameter names the fallback brush. A parameter that is not a string means no
            // fallback, so the result is null.
            var defaultBrushName = parameter is string ? parameter as string : null;

            // To brush
            if (!(value is Color))
            {
                if (defaultBrushName.IsNull())
                {
                    return null;
                }
                // WPF's BrushConverter parses the name, so it accepts color names as well as hex
                // forms such as "#FF0000".
                return solidColorBrushConverter.ConvertFromString(defaultBrushName) as SolidColorBrush;
            }

            // From color
            var color = (Color)value;
            var brush = new SolidColorBrush() { Color = color };
            // Freezing makes the brush read-only, so it can be shared across threads and WPF does
            // not track changes on it.
            brush.Freeze();
            return brush;
        }

        public object? ConvertBack(object? value, Type targetType, object? parameter, System.Globalization.CultureInfo culture)
        {
            // Define
            var defaultColorName = parameter is string ? parameter as string : null;

            // To color
            if (!(value is SolidColorBrush))
            {
                if (defaultColorName.IsNull())
                {
                    return null;
                }
                // In this direction the fallback name is resolved with Colors.FromName instead of
                // BrushConverter.
                return LorsaRa.Common.Colors.Colors.FromName(defaultColorName);
            }

            // From brush
            var brush = value as SolidColorBrush;
            // Only the A, R, G and B bytes are copied, so other brush properties such as Opacity
            // are not carried back into the Color.
            return new Color() { A = brush.Color.A, R = brush.Color.R, G = brush.Color.G, B = brush.Color.B };
        }

        #endregion
        #region Static

        public static ColorToSolidColorBrushConverter Instance = new ColorToSolidColorBrushConverter();

        #endregion
    }
}
