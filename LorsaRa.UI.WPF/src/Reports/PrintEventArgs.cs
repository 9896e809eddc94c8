/*
 * Event data carrying a Report, set once in the constructor and read-only afterwards.
 */
namespace LorsaRa.UI.WPF.Reports
{
    public class PrintEventArgs
    {
        private Report _report;

        public PrintEventArgs(Report report)
        {
            _report = report;
        }

        public Report Report
        {
            get { return _report; }
        }
    }
}
