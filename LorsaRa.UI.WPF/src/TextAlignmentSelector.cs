/*
 * A Control for choosing a TextAlignment, whose appearance comes from a default style keyed to its
 * own type; TextAlignment binds two-way by default. Static helpers map an alignment to a localized
 * resource label and to a PNG image that is cached per value. The two nested converters expose
 * these helpers for one-way bindings in that style.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Media.Imaging;

using LorsaRa.UI.WPF.Properties;
using LorsaRa.Common.WPF;

namespace LorsaRa.UI.WPF
{
    public class TextAlignmentSelector : Control
    {
        public static DependencyProperty TextAlignmentProperty;

        /// <summary>
        /// This cache is shared by all instances and holds one image per alignment value requested
        /// through ToImageSource.
        /// </summary>
        static Dictionary<TextAlignment, ImageSource> _imageCache = new Dictionary<TextAlignment, ImageSource>();

        static TextAlignmentSelector()
        {
            // Overriding DefaultStyleKey lets the style defined for this type be applied as its
            // default template.
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(TextAlignmentSelector), new FrameworkPropertyMetadata(typeof(TextAlignmentSelector)));
            // The default is Left, and bindings are two-way unless they say otherwise, so a
            // selection made in the control flows back to the bound source.
            TextAlignmentProperty = DependencyProperty.Register("TextAlignment", typeof(TextAlignment), typeof(TextAlignmentSelector), new FrameworkPropertyMetadata(TextAlignment.Left, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));
        }

        public TextAlignment TextAlignment
        {
            get { return (TextAlignment)GetValue(TextAlignmentProperty); }
            set { SetValue(TextAlignmentProperty, value); }
        }

        /// <summary>
        /// Any value outside the four handled cases returns null.
        /// </summary>
        public static string ToText(TextAlignment value)
        {
            string result = null;
            switch (value)
            {
                case TextAlignment.Center: result = Properties.Resources.TextAlignmentSelector_Center; break;
                case TextAlignment.Justify: result = Properties.Resources.TextAlignmentSelector_Justify; break;
                case TextAlignment.Left: result = Properties.Resources.TextAlignmentSelector_Left; break;
                case TextAlignment.Right: result = Properties.Resources.TextAlignmentSelector_Right; break;
            }
            return result;
        }

        public static ImageSource ToImageSource(TextAlignment value)
        {
            ImageSource result;
            if (!_imageCache.TryGetValue(value, out result))
            {
                // The file name is the enum name, so Center becomes
                // Images/TextAlignmentSelector/Center.png, resolved by PackStreamHelper against
                // this type.
                result = new BitmapImage(PackStreamHelper.CreateApplicationUri(string.Format("Images/TextAlignmentSelector/{0}.png", value), typeof(TextAlignmentSelector)));
                _imageCache[value] = result;
            }
            return result;
        }

        public class TextAlignmentToTextConverter : IValueConverter
        {
            /// <summary>
            /// A stateless shared instance, so one object can serve every binding.
            /// </summary>
            public static readonly TextAlignmentToTextConverter Instance = new TextAlignmentToTextConverter();

            public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
            {
                // The value is unboxed directly, so anything other than a boxed TextAlignment
                // throws InvalidCastException.
                return TextAlignmentSelector.ToText((TextAlignment)value);
            }

            public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
            {
                // The conversion is one-way only, so a two-way binding through this converter
                // throws on write-back.
                throw new NotImplementedException();
            }
        }

        public class TextAlignmentToImageSourceConverter : IValueConverter
        {
            public static readonly TextAlignmentToImageSourceConverter Instance = new TextAlignmentToImageSourceConverter();

            public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
            {
                return TextAlignmentSelector.ToImageSource((TextAlignment)value);
            }

            public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
            {
                throw new NotImplementedException();
            }
        }
    }
}
