/*
 * Converts doubles between two qualities given at construction. Convert maps from the source
 * quality to the target, and ConvertBack calls the same helper with the two swapped. Values of any
 * other type, including float and int, pass through unchanged.
 */
using LorsaRa.Common.Qualities;
using System;
using System.Globalization;
using System.Windows.Data;

namespace LorsaRa.Common.WPF.Converters
{
    public class QualifiedValueConverter : IValueConverter
    {
        private IQuality _source;
        private IQuality _target;

        /// <summary>
        /// Both qualities are required and are set only here, so the conversions never see a
        /// missing quality.
        /// </summary>
        public QualifiedValueConverter(IQuality source, IQuality target)
        {
            ValidationHelper.ValidateNonNullArgument(source, nameof(source));
            ValidationHelper.ValidateNonNullArgument(target, nameof(target));

            _source = source;
            _target = target;
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is double)
            {
                return LorsaRa.Common.Qualities.Helper.Convert((double)value, _source, _target);
            }

            return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is double)
            {
                return LorsaRa.Common.Qualities.Helper.Convert((double)value, _target, _source);
            }

            return value;
        }
    }
}
