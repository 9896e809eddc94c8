/*
 * Contract pairing a settable string name with a settable untyped value.
 */
namespace LorsaRa.UI.WPF.Reports
{
    public interface IReportFilterData
    {
        string Name { get; set; }
        object Value { get; set; }
    }
}
