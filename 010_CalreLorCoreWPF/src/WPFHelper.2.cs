using System.Windows;

namespace CalreLor.Core.WPF
{
	public static partial class WPFHelper
	{
		public static ComponentResourceKey ReportSettingsTemplateKey = new ComponentResourceKey(typeof(WPFHelper), "ReportSettingsTemplate");

		/// <summary>
		/// Takes the template of the report settings panel from the application's resources.
		/// </summary>
		private static void InitReportTemplates()
		{
			_reportSettingsTemplate = Application.Current.FindResource(ReportSettingsTemplateKey) as DataTemplate;
		}
	}
}
