/*
 * Turns a single ValidationError, or a sequence of them, into display text. A single error uses
 * its ToText extension. A sequence joins each error's ErrorContent text, with null content as
 * empty text, separated by the converter parameter.
 */
using LorsaRa.Common.Collections;
using LorsaRa.Common.WPF;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Controls;
using System.Windows.Data;

namespace LorsaRa.Common.WPF.Converters
{
    public class ValidationErrorsToStringConverter : IValueConverter
    {
        public static readonly ValidationErrorsToStringConverter Instance = new ValidationErrorsToStringConverter();

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is ValidationError)
            { 
                return (value as ValidationError).ToText();
            }

            IEnumerable<ValidationError> errors = value as IEnumerable<ValidationError>;

            // Without a parameter the delimiter is two newlines, which puts an empty line between
            // consecutive errors.
            return errors.ToText(error => error.ErrorContent == null ? string.Empty : error.ErrorContent.ToString(), parameter == null ? "\n\n" : parameter.ToString());
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
