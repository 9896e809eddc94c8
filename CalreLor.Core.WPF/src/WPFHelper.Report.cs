using System.Linq;
using System.Windows;
using System.Windows.Data;

using LorsaRa.Common.Collections;
using LorsaRa.Common.WPF.Converters;
using LorsaRa.Math.LinearAlgebra;
using LorsaRa.Modelling.Scene.Nodes;

namespace CalreLor.Core.WPF
{
	public static partial class WPFHelper
	{
		public static ComponentResourceKey ReportSettingsTemplateKey = new ComponentResourceKey(typeof(WPFHelper), "ReportSettingsTemplate");

		/// <summary>
		/// Report/ProjectTemplate.xaml: the section template of a report settings item, the current
		/// report template's resource keyed by the item's Id.
		/// </summary>
		public static IValueConverter ReportSectionTemplateConverter = new DelegateConverter((v) =>
		{
			return v == null ? null : LorsaRa.UI.WPF.Reports.ReportViewer.Current?.Report?.Template?.TryFindResource(v) as DataTemplate;
		});

		/// <summary>
		/// Report/ProjectTemplate.xaml: a switchgear item's components for the positions table, of
		/// the product types and in the order the current report's settings hold (the section's
		/// Edit dialog sets them).
		/// </summary>
		public static IValueConverter PositionsTableComponentsConverter = new DelegateConverter((v) =>
		{
			var reportSettings = LorsaRa.UI.WPF.Reports.ReportViewer.Current?.Report?.ReportSettings;
			if (!(v is Project.SwitchgearItem switchgearItem) || reportSettings == null)
				return null;
			return switchgearItem.GetPositionsTableComponents(reportSettings.Value<ProductType[]>(Helper.PositionsTableProductTypesProperty), reportSettings.Value<CalreLor.Core.Report.PositionTableOrder>(Helper.PositionsTableProductOrderProperty));
		});

		/// <summary>
		/// Report/ProjectTemplate.xaml: the page borders of a scheme, one printed page each.
		/// </summary>
		public static IValueConverter PageBorderNodesConverter = new DelegateConverter((v) =>
		{
			return (v as ISceneNode<Vector2>)?.Children.OfType<PageBorderNode>().ToArray();
		});

		/// <summary>
		/// Report/ProjectTemplate.xaml: the conformity certificate of a project (first value) and
		/// one of its switchgear items (second value).
		/// </summary>
		public static IMultiValueConverter ConformityCertificateDataConverter = new DelegateMultiConverter((v) =>
		{
			if (v == null || v.Length != 2 || !(v[0] is Project.Project project) || !(v[1] is Project.SwitchgearItem switchgearItem))
				return null;
			return new CalreLor.Core.Report.ConformityCertificateData(project, switchgearItem);
		});

		/// <summary>
		/// Takes the template of the report settings panel from the application's resources.
		/// </summary>
		private static void InitReportTemplates()
		{
			_reportSettingsTemplate = Application.Current.FindResource(ReportSettingsTemplateKey) as DataTemplate;
		}
	}
}
