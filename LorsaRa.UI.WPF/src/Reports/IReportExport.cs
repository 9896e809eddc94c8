/*
 * Contract for a named export operation that receives a Report.
 */
namespace LorsaRa.UI.WPF.Reports
{
    public interface IReportExport
    {
        string Name { get; }

        void Export(Report report);
    }
}
