/*
 * Wraps a single value into an enumerable through the ToEnumerable extension, so a lone object can
 * feed a control that expects a collection. On the way back it returns the first element of the
 * enumerable.
 */
using LorsaRa.Common.Collections;
using System;
using System.Globalization;
using System.Windows.Data;

namespace LorsaRa.Common.WPF.Converters
{
    public class ObjectToEnumerableConverter : IValueConverter
    {
        public static readonly ObjectToEnumerableConverter Instance = new ObjectToEnumerableConverter();

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value.ToEnumerable();
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var enumerator = (value as System.Collections.IEnumerable).GetEnumerator();
            enumerator.MoveNext();
            return enumerator.Current;
        }
    }
}
