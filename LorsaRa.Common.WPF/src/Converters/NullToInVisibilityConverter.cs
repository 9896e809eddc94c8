/*
 * Maps any non-null value to Visibility.Visible and null to a hidden state. By default null
 * becomes Collapsed. Passing Visibility.Hidden, or the text "Hidden", as converter parameter makes
 * null Hidden instead.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace LorsaRa.Common.WPF.Converters
{
    public class NullToInVisibilityConverter : IValueConverter
    {
        /// <summary>
        /// Shared instance for use as a static resource; the converter holds no state.
        /// </summary>
        public static readonly NullToInVisibilityConverter Instance = new NullToInVisibilityConverter();

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value != null)
            {
                return Visibility.Visible;
            }

            // value == null
            if (IsParameterEqual(parameter, Visibility.Hidden))
            {
                return Visibility.Hidden;
            }

            // default
            return Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return (Visibility)value != Visibility.Visible;
        }

        /// <summary>
        /// Accepts the parameter either as a Visibility value or as its name in text, as it arrives
        /// from XAML. Any other type, null included, compares unequal.
        /// </summary>
        public static bool IsParameterEqual(object parameter, Visibility visibility)
        {
            if (parameter is Visibility)
            {
                return (Visibility)parameter == visibility;
            }

            string textParameter = parameter as string;

            // The switch compares the text with the exact enum name of the requested member, so
            // "hidden" in lower case does not match Hidden.
            if (textParameter is string)
            {
                switch (visibility)
                {
                    case Visibility.Hidden:
                        return string.Equals(Visibility.Hidden.ToString(), textParameter);
                    case Visibility.Visible:
                        return string.Equals(Visibility.Visible.ToString(), textParameter);
                    case Visibility.Collapsed:
                        return string.Equals(Visibility.Collapsed.ToString(), textParameter);
                }
            }

            return false;
        }
    }
}
