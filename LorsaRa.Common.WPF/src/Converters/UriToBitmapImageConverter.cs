/*
 * Loads a local image file named by a Uri into a BitmapImage for display, optionally decoded at a
 * given pixel size. A null Uri, or one whose LocalPath is not an existing file, gives null. Any
 * exception while reading the size or creating the image is swallowed and also gives null.
 * ConvertBack returns the Uri the image was created from.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media.Imaging;

namespace LorsaRa.Common.WPF.Converters
{
    public class UriToBitmapImageConverter : IValueConverter
    {
        public static readonly UriToBitmapImageConverter Instance = new UriToBitmapImageConverter();

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Require URI.
            Uri uri = value as Uri;

            // Validate URI.
            if (uri == null)
            {
                return null;
            }

            try
            {
                // Validate file.
                if (!File.Exists(uri.LocalPath))
                {
                    return null;
                }

                // Explicit size.
                Size size = new Size();

                // The parameter may be a Size, or anything Size's type converter accepts, such as
                // the XAML text "64,48".
                if (parameter != null)
                {
                    if (parameter is Size)
                    {
                        size = (Size)parameter;
                    }
                    else
                    {
                        size = (Size)TypeDescriptor.GetConverter(typeof(Size)).ConvertFrom(parameter);
                    }
                }

                // Create image.
                BitmapImage image = new BitmapImage();

                image.BeginInit();
                // A zero dimension is left for the decoder to choose, so with no parameter the
                // image decodes at its natural size. Casting truncates, so a width of 64.9 becomes
                // 64.
                image.DecodePixelWidth = (int)size.Width;
                image.DecodePixelHeight = (int)size.Height;
                image.UriSource = uri;
                image.EndInit();

                return image;
            }
            catch (Exception)
            {
                return null;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return (value as BitmapImage).UriSource;
        }
    }
}
