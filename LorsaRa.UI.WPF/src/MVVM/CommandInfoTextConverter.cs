/*
 * Turns a bound command into tooltip-style text. A RelayCommandBase's name, text and description
 * go through the shared CommandInputBindings formatter. Converting back is not supported.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;
using LorsaRa.Common.MVVM;

namespace LorsaRa.UI.WPF.MVVM
{
    public class CommandInfoTextConverter : IValueConverter
    {
        public static readonly CommandInfoTextConverter Instance = new CommandInfoTextConverter();

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            RelayCommandBase command = value as RelayCommandBase;
            // Any value that is not a RelayCommandBase, null included, yields null, so the target
            // shows nothing.
            if (command == null)
                return null;
            return CommandInputBindings.Instance.FormatInfoText(command.Name, command.Text, command.Description);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
