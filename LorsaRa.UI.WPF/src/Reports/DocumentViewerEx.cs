using System.Windows.Controls;

namespace LorsaRa.UI.WPF.Reports
{
	/// <summary>The document viewer that report viewers derive from.</summary>
	public class DocumentViewerEx : DocumentViewer
	{
	}
}
