/*
 * Backs a separate window tied to the project view model, and adds the projects view model's
 * commands to its own set when that view model exists. Clear removes the second render window from
 * each of the front view, one-pole and three-pole scheme editors, and disposes its host when that
 * host is disposable. It skips this step if the project view model is already cleared.
 */
using LorsaRa.Common;
using LorsaRa.Common.MVVM;
using LorsaRa.Modelling.Scene;
using LorsaRa.Products;
using System;
using System.Linq;
using LorsaRa.Math.LinearAlgebra;

namespace CalreLor.Core.Project
{
	public class RenderWindowViewModel : WindowViewModelBase<object>
	{
		public RenderWindowViewModel(ProjectViewModel projectViewModel)
		{
			ValidationHelper.ValidateNonNullArgument(projectViewModel, nameof(projectViewModel));
			this.ProjectViewModel = projectViewModel;
			// Opens as a separate window.
			this.NavigationConfiguration.NavigationType = NavigationType.Window;
		}

		public ProjectViewModel ProjectViewModel
		{
			get;
			private set;
		}

		public override void Clear()
		{
			base.Clear();

			if (this.ProjectViewModel == null)
			{
				return;
			}
			if (!this.ProjectViewModel.IsCleared)
			{
				foreach (var pview in new ProjectViewViewModel[] { ProjectViewModel.FrontViewViewModel, 
																    ProjectViewModel.OnePoleSchemeViewModel, 
																    ProjectViewModel.ThreePoleSchemeViewModel })
                {
                    // Skips the first render window and takes the second, which must exist or
                    // First throws.
                    var renderWindow = pview.Editor.RenderWindows.Skip(1).First();
                    pview.Editor.RemoveRenderWindow(renderWindow);
					(renderWindow.Host as IDisposable)?.Dispose();
				}
			}

			this.ProjectViewModel = null;
		}

		protected override void InitCommands()
		{
			if (AppInitialization<CalreLorInitialization>.Instance?.ProjectsViewModel != null)
			{
				this.Commands.Add(AppInitialization<CalreLorInitialization>.Instance.ProjectsViewModel.Commands);
			}
		}
	}
}
