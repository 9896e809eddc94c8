/*
 * Shows a Uri as text and parses text back into a Uri, mirroring StringToUriConverter. Null
 * converts to null in both directions, and empty text also converts back to null.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace LorsaRa.Common.WPF.Converters
{
    public class UriToStringConverter : IValueConverter
    {
        public static readonly UriToStringConverter Instance = new UriToStringConverter();

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Require URI.
            Uri uri = value as Uri;

            // Validate URI.
            if (uri == null)
            { 
                return null;
            }

            // Absolute or localized path.
            string text;

            if (uri.IsFile)
            {
                text = uri.LocalPath;
            }
            else
            {
                text = Uri.UnescapeDataString(uri.AbsoluteUri);
            }

            return text;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Require string.
            string text = value as string;

            // Validate string.
            if (string.IsNullOrEmpty(text))
            {
                return null;
            }

            // Create URI.
            return new Uri(text);
        }
    }
}
