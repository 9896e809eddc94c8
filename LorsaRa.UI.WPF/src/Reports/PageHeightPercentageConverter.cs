/*
 * A binding converter that turns the fraction given as the ConverterParameter into that share of
 * the current report's page height minus the top and bottom margins. The bound value is ignored.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Data;

namespace LorsaRa.UI.WPF.Reports
{
    public class PageHeightPercentageConverter : IValueConverter
    {
        public static readonly PageHeightPercentageConverter Instance = new PageHeightPercentageConverter();

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            double percentage = 0;

            // A string parameter is parsed with the invariant culture, so "0.5" works under any
            // locale; a failed parse leaves 0.
            if (parameter is string)
            {
                double.TryParse(parameter as string, NumberStyles.Any, CultureInfo.InvariantCulture, out percentage);
            }
            else if (parameter is double)
            {
                percentage = (double) parameter;
            }

            if (percentage == 0)
            {
                return 0d;
            }

            // 0 is returned when there is no current viewer, report or settings, the same as for a
            // zero fraction.
            ReportViewer currentViewer = ReportViewer.Current;
            if (currentViewer == null)
            {
                return 0d;
            }

            Report report = currentViewer.Report;
            if (report == null)
            {
                return 0d;
            }

            var rs = report.ReportSettings;
            if (rs == null)
            {
                return 0d;
            }
            double height = rs.ActualPageSize.Height;
            var pageMargin = rs.PageMargin;

            // For example, a page height of 1000 with top and bottom margins of 50 and a parameter
            // of "0.5" gives (1000 − 100) × 0.5 = 450.
            height -= pageMargin.Bottom + pageMargin.Top;

            return height*percentage;

        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
