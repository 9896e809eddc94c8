/*
 * Shows the Id of the enclosure that a report page belongs to. Each time a page connects, it reads
 * that page's data contexts. A Project advances a running index by one, while a SwitchgearItem
 * sets the index to that item's position in the current project's EnclosureItems. The Text changes
 * only when the index is in range.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using LorsaRa.UI.WPF.Reports;
using LorsaRa.Common;
using CalreLor.Core.Project;

namespace CalreLor.Core.WPF.Report
{
	public class EnclosureIdTextBlock : TextBlock, IReportControl
	{
		/// <summary>
		/// Starts at -1, so the first project page moves it to 0. The value persists across pages
		/// for the same control, and a SwitchgearItem that is not in the list maps to 0.
		/// </summary>
		private int _switchgearItemIndex;

		public EnclosureIdTextBlock()
		{
			_switchgearItemIndex = -1;
		}

		public void OnFlowDocumentReady()
		{
		}

		public void OnPageConnected()
		{
			var project = AppInitialization<CalreLorInitialization>.Instance.ProjectsViewModel.GetCurrentProject() as Project.Project;
			if (project == null)
				return;
			
			var report = ReportViewer.Current;
			if (report == null)
				return;

			var reportEngine = report.Report;
			if (reportEngine == null)
				return;

			var template = reportEngine.Template;
			if (template == null)
				return;

			var switchgearItems = project.EnclosureItems;
			var pageIndex = template.PageIndex;
			if (template.PageIndexToDataContexts.TryGetValue(pageIndex, out IList<object> objects))
			{
				var proj = objects.OfType<CalreLor.Core.Project.Project>().FirstOrDefault();
				if (proj != null)
				{
					_switchgearItemIndex++;
				}
				else
				{
					var item = objects.OfType<CalreLor.Core.Project.SwitchgearItem>().FirstOrDefault();
					if (item != null)
						_switchgearItemIndex = Math.Max(0, switchgearItems.IndexOf(item));
				}
			}
			if (_switchgearItemIndex > -1 && switchgearItems.Count > _switchgearItemIndex)
			{
				Text = switchgearItems[_switchgearItemIndex].Id;
			}
		}

		public void OnPageDisconnected()
		{
		}
	}
}
