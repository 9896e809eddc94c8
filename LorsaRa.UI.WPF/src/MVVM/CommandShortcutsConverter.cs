/*
 * Converts a bound RelayCommandBase into its registered shortcut text through
 * CommandInputBindings.FormatShortcuts. A non-command value passes a null name and so yields null;
 * converting back throws.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;
using LorsaRa.Common;
using LorsaRa.Common.MVVM;

namespace LorsaRa.UI.WPF.MVVM
{
    public class CommandShortcutsConverter : IValueConverter
    {
        public static readonly CommandShortcutsConverter Instance = new CommandShortcutsConverter();

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return CommandInputBindings.Instance.FormatShortcuts((value as RelayCommandBase)?.Name);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
