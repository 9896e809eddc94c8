/*
 * Turns text into a Uri and back, mirroring UriToStringConverter. Null or empty text gives null.
 * Other text goes to the Uri constructor, which accepts only absolute URIs and throws for relative
 * ones.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace LorsaRa.Common.WPF.Converters
{
    public class StringToUriConverter : IValueConverter
    {
        public static readonly StringToUriConverter Instance = new StringToUriConverter();

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Require string.
            string text = value as string;

            // Validate string.
            if (string.IsNullOrEmpty(text))
            {
                return null;
            }

            return new Uri(text);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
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
    }
}
