/*
 * A markup extension that yields WidthRatio times the current report's page width minus the left
 * and right margins, or 0 when there is no viewer, report or settings. The value is worked out
 * when ProvideValue runs during XAML loading, so later page changes do not update it.
 */
using System;
using System.Windows.Markup;

namespace LorsaRa.UI.WPF.Reports
{
    public class PageWidthPercentage : MarkupExtension
    {
        private double _widthRatio;
        public PageWidthPercentage(double widthRatio)
        {
            _widthRatio = widthRatio;
        }

        [ConstructorArgument("widthRatio")]
        public double WidthRatio
        {
            get { return _widthRatio; }
            set { _widthRatio = value; }
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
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
            double width = rs.ActualPageSize.Width;
            var pageMargin = rs.PageMargin;

            // For example, a width of 800 with margins of 40 and 40 and a ratio of 0.25 gives (800
            // − 80) × 0.25 = 180.
            width -= pageMargin.Left + pageMargin.Right;

            return width * WidthRatio;
        }
    }
}
