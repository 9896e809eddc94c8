using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Navigation;
using LorsaRa.Common;
using LorsaRa.Common.Bugs;
using LorsaRa.UI.WPF.MVVM;
using CalreLor.Core;
using CalreLor.Core.WPF;

namespace CalreLor
{
	/// <summary>
	/// The program's start: sets up CalreLor, opens the main window with the projects, and clears
	/// CalreLor on exit.
	/// </summary>
	public partial class App : Application
	{
		protected override void OnStartup(StartupEventArgs e)
		{
			base.OnStartup(e);

			var initialization = new CalreLorInitialization(new EmailIssueReporter());
			AppInitialization<CalreLorInitialization>.Instance = initialization;
			// Init creates the navigation service and the projects view model, which the WPF
			// set-ups below use; InitRenderWindowFactory reads the instance set above.
			initialization.Init();
			WPFHelper.InitNavigationService(LorsaRa.Common.MVVM.NavigationService.Current);
			WPFHelper.InitIcons();
			WPFHelper.InitRenderWindowFactory();
			WPFHelper.InitConditionTemplates();
			WPFHelper.SetAssumedLoadingFactorTemplate();
			// The property lists' value templates (text, numbers, multi-culture text, yes/no), which
			// PropertyControl looks up by the value's type.
			LorsaRa.UI.WPF.ValueControl.AddDefaultStringTemplate(Resources);
			LorsaRa.UI.WPF.ValueControl.AddDefaultNumbersTemplate(Resources);
			LorsaRa.UI.WPF.ValueControl.AddDefaultMultiCultureStringTemplate(Resources);
			LorsaRa.UI.WPF.ValueControl.AddCheckBoxBoolTemplate(Resources);
			// The keyboard shortcuts (the stored ones, else the defaults) as the commands' input gestures,
			// which each view's ViewHost binds; the commands' tooltips show them.
			var shortcuts = ApplicationSettings.Instance.GetValue(CalreLor.Core.Helper.KeyboardShortCutsProperty) as List<KeyboardShortCutItem> ?? CalreLor.Core.Helper.CreateDefaultKeyboardShortCuts();
			foreach (var shortcut in shortcuts.Where(s => !string.IsNullOrEmpty(s.ShortCut)))
				CommandInputBindings.Instance.AddInputGesture(shortcut.CommandName, (InputGesture)new KeyGestureConverter().ConvertFromInvariantString(shortcut.ShortCut));
			CommandInputBindings.Instance.GetCommandShortCut = CommandInputBindings.Instance.FormatShortcuts;

			// The main window hosts a page, from which the print preview is navigated to and back.
			var window = new NavigationWindow { ShowsNavigationUI = false, Width = 1280, Height = 800 };
			initialization.ProjectsViewModel.SetupWindow(window);
			window.Navigate(new MainPageBase { Content = new ViewHost(initialization.ProjectsViewModel) });
			MainWindow = window;
			window.Show();

			// InitUI hides the main window while the welcome wizard runs, so it comes after Show.
			initialization.InitUI();

			// Once the main window has loaded (after a first start's welcome wizard), the projects
			// view model opens the command line's files and the backups, starts the catalogs'
			// loading and creates the first project.
			if (window.IsLoaded)
				initialization.ProjectsViewModel.ExecuteCommand("OnLoaded");
			else
				window.Loaded += (sender, args) => initialization.ProjectsViewModel.ExecuteCommand("OnLoaded");
		}

		protected override void OnExit(ExitEventArgs e)
		{
			// The projects view model's exit handler runs first (base.OnExit raises Exit).
			base.OnExit(e);
			AppInitialization<CalreLorInitialization>.Instance.Clear();
		}
	}
}
