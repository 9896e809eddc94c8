/*
 * Contract of three parameterless void callbacks that a report control implements.
 */
namespace LorsaRa.UI.WPF.Reports
{
    public interface IReportControl
    {
        void OnPageConnected();

        void OnPageDisconnected();

        void OnFlowDocumentReady();
    }
}
