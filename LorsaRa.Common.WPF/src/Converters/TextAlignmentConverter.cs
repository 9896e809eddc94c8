/*
 * Translates between the library's Alignment enum and WPF's TextAlignment in both directions,
 * either through the static Convert overloads or as a binding converter. Near maps to Left, Far to
 * Right, Center to Center and Stretch to Justify.
 */
using System;
using System.Globalization;
using System.Windows;

namespace LorsaRa.Common.WPF.Converters
{
    public class TextAlignmentConverter : System.Windows.Data.IValueConverter
    {
        public static readonly TextAlignmentConverter Instance = new TextAlignmentConverter();

        public static TextAlignment Convert(Alignment textAlignment)
        {
            switch (textAlignment)
            {
                case Alignment.Near:
                    return TextAlignment.Left;
                case Alignment.Far:
                    return TextAlignment.Right;
                case Alignment.Center:
                    return TextAlignment.Center;
                case Alignment.Stretch:
                    return TextAlignment.Justify;
                // Values outside the four named members fall back to Left, which the reverse
                // mapping turns into Near.
                default:
                    return TextAlignment.Left;
            }
        }

        public static Alignment Convert(TextAlignment textAlignment)
        {
            switch (textAlignment)
            {
                case TextAlignment.Left:
                    return Alignment.Near;
                case TextAlignment.Right:
                    return Alignment.Far;
                case TextAlignment.Center:
                    return Alignment.Center;
                case TextAlignment.Justify:
                    return Alignment.Stretch;
                default:
                    // Any other TextAlignment, such as an undefined integer cast to the enum, maps
                    // to Near.
                    return Alignment.Near;
            }
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The cast unboxes, so the bound value must be an Alignment or the cast throws. The
            // cast, not the runtime type, picks the static overload.
            return Convert((Alignment)value);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return Convert((TextAlignment)value);
        }
    }
}
