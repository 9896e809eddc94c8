/*
 * Shows a number of seconds as a time of day on today's date, and turns a DateTime back into
 * seconds since midnight. Input may be a double, float, int or parseable string. Other inputs and
 * unparseable text return Binding.DoNothing, which leaves the target unchanged.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace LorsaRa.Common.WPF.Converters
{
    public class SecondsToDateTimeConverter : IValueConverter
    {
        public static readonly SecondsToDateTimeConverter Instance = new SecondsToDateTimeConverter();

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is double || value is float || value is int || value is string)
            {
                double seconds = 0;

                if (value is string)
                {
                    // double.TryParse without a format provider uses the current culture's number
                    // format, so the decimal separator follows that culture.
                    if (!double.TryParse(value as string, out seconds))
                    {
                        return Binding.DoNothing;
                    }
                }
                else
                {
                    seconds = System.Convert.ToDouble(value);
                }

                return DateTime.Today + TimeSpan.FromSeconds(seconds);
            }

            return Binding.DoNothing;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is DateTime)
            {
                DateTime dateTime = (DateTime)value;

                // Only hour, minute and second are read, so fractions are dropped: 3725.5 seconds
                // shows as 01:02:05.5 and converts back to 3725.
                return new TimeSpan(dateTime.Hour, dateTime.Minute, dateTime.Second).TotalSeconds;
            }

            return Binding.DoNothing;
        }
    }
}
