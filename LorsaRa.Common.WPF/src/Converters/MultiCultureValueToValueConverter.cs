/*
 * Binding converter that picks one culture's entry out of a multi-culture value. When set, the
 * converter's own Culture and DefaultValue override the binding's culture and converter parameter.
 * The resulting parameter is returned for any other kind of value and is also passed to the
 * indexer along with the culture.
 */
using LorsaRa.Common.Collections;
using System;
using System.Globalization;
using System.Windows.Data;

namespace LorsaRa.Common.WPF.Converters
{
    public class MultiCultureValueToValueConverter : IValueConverter
    {
        public static readonly MultiCultureValueToValueConverter Instance = new MultiCultureValueToValueConverter();

        public object DefaultValue { get; set; }
        public CultureInfo Culture { get; set; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Only a value that is an IMultiCultureValueBase and also implements
            // IIndexerWithDefaultValue<CultureInfo> gets through both casts; anything else, null
            // included, leaves this null and takes the fallback path.
            IIndexerWithDefaultValue<CultureInfo> multiCultureValue = value as IMultiCultureValueBase as IIndexerWithDefaultValue<CultureInfo>;

            //check for explicit culture.
            if (Culture != null)
            {
                culture = Culture;
            }

            // Check for explicit DefaultValue.
            if (DefaultValue != null)
            {
                parameter = DefaultValue;
            }

            // Require multi culture value or return default value.
            if (multiCultureValue == null)
            {
                return parameter;
            }

            // Request value.
            return multiCultureValue[culture, parameter];
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
