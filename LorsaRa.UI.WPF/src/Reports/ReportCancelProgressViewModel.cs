/*
 * Cancel-and-progress view model for report writes; an assigned Report supplies the page-based
 * percentage, and the base computation is used when none is set.
 */
using System.Windows.Documents.Serialization;

namespace LorsaRa.UI.WPF.Reports
{
	#region ReportCancelProgressViewModel
	public class ReportCancelProgressViewModel : SerializerWriterCancelProgressViewModel
    {
		private Report _report;
		public Report Report
		{
			get { return _report; }
			set { SetValue(nameof(Report), _report != value, value, ref _report, true); }
		}

		protected override int ComputeProgressPercentage(WritingProgressChangedEventArgs e)
		{
			if(this.Report != null)
				return this.Report.ComputeProgressPercentage(e);
			
			return base.ComputeProgressPercentage(e);
		}
    }

	#endregion //ReportCancelProgressViewModel
}
