/*
 * Handles a second launch of the single-instance application. It syncs the thread culture, passes
 * the new command line to the projects view model's OpenValid when a model is loaded, and then
 * runs the base handling.
 */
using System.Linq;
using System.Windows;
using Microsoft.VisualBasic.ApplicationServices;
using LorsaRa.Common;
using LorsaRa.Data.Project;
using LorsaRa.Common.MVVM;
using LorsaRa.Common.Documents;
using LorsaRa.UI.WPF;

namespace LorsaRa.DesignCenter.Project
{
	public abstract class SingleInstanceApplicationHelper : LorsaRa.UI.WPF.SingleInstanceApplicationHelper
	{
		protected abstract ProjectsViewModel ProjectsViewModel { get; }

		protected override void OnStartupNextInstance(Microsoft.VisualBasic.ApplicationServices.StartupNextInstanceEventArgs e)
		{
			CultureSelector.Instance.SynchronizeThreadCulture(true);

			ProjectsViewModel viewModel = ProjectsViewModel;

			if(viewModel != null && viewModel.Model != null)
				viewModel.OpenValid(e.CommandLine.ToArray());

			base.OnStartupNextInstance(e);
		}
	}
}
