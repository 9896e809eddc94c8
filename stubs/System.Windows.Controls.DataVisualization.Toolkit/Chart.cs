// Stand-in for the WPF Toolkit chart control (System.Windows.Controls.DataVisualization.Toolkit): only the Chart base class that ColumnChart derives from; it draws nothing.
namespace System.Windows.Controls.DataVisualization.Charting
{
    public class Chart : Control
    {
    }
}
