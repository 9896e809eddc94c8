/*
 * Connects the application's view models to WPF windows, wizards and pages, and prepares the
 * converters, templates, icons and rendering factories that its XAML relies on.
 * InitNavigationService registers one lambda per view-model type with the navigation service, plus
 * a drag-start routine; each lambda builds a host window or page for the view model and shows it.
 * The static converters and ComponentResourceKey fields are meant for bindings and resource
 * lookups. Several converters share the lazily created NullRccb product, so a "nothing selected"
 * entry can sit in a list and be mapped back to null. The report page is handled by Loaded and
 * Unloaded handlers that attach and detach each other's counterparts, which changes how the main
 * window reacts to closing while a report is shown.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Resources;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Navigation;

using LorsaRa.Common;
using LorsaRa.Common.Bugs;
using LorsaRa.Common.Collections;
using LorsaRa.Common.Conditions;
using LorsaRa.Common.Documents;
using LorsaRa.Common.MVVM;
using LorsaRa.Common.Reports;
using LorsaRa.Common.WPF.Converters;
using LorsaRa.Modelling.Scene;
using LorsaRa.Modelling.Scene.Nodes;
using LorsaRa.Products;
using LorsaRa.UI.WPF;
using LorsaRa.UI.WPF.Conditions;
using LorsaRa.UI.WPF.MVVM;
using LorsaRa.UI.WPF.PropertyDefinitions;
using LorsaRa.UI.WPF.Reports;

namespace CalreLor.Core.WPF
{
	public static partial class WPFHelper
{
		/// <summary>
		/// Backing field for NullRccb. It is created on first read and then kept, so every later
		/// read returns the same instance.
		/// </summary>
		private static LorsaRa.Products.Product _nullRccb;

		/// <summary>
		/// Placeholder product that stands for "no product" in selection lists.
		/// AppendNullItemConverter, SelectedItemConverter and CatalogNumberAndPositionTextConverter
		/// compare against it by reference, so they depend on this getter returning one shared
		/// object.
		/// </summary>
		public static LorsaRa.Products.Product NullRccb
	{
			get
		{
			if (_nullRccb == null)
			{
				_nullRccb = new LorsaRa.Products.Product();
			} // if

			return _nullRccb;
		}
	}

		/// <summary>
		/// Report settings template handed to every ReportViewViewModel. The report navigation
		/// lambda reads a null value here as "report templates not yet set up" and calls
		/// InitReportTemplates before using it.
		/// </summary>
		private static DataTemplate _reportSettingsTemplate;

		/// <summary>
		/// Registers, for each view-model type, the code that shows it. A handler receives the view
		/// model, builds its window, wizard or page, and returns either the ShowDialog result or a
		/// fixed true. Handlers that use ShowDialog block until the user closes the window. The
		/// download progress, render window and heating popup handlers call Show and return at
		/// once.
		/// </summary>
		public static void InitNavigationService( INavigationService navigationService) 
    {
			// Installs the library's WPF implementations on the service before the
			// application-specific drag and navigation handlers below are added.
			LorsaRa.UI.WPF.MVVM.Helper.SetWPFImplementations(navigationService);
			// Drag start converts the platform-neutral DataContainer and DragDropOperation into
			// WPF data and effects. It then runs DoDragDrop from the main window, which blocks
			// until the drop ends. Exceptions are logged instead of reaching the code that started
			// the drag.
			navigationService.SetDragStartImplementation(
delegate ( DataContainer data,  DragDropOperation effects)
			{
				try
				{
					DragDrop.DoDragDrop(Application.Current.MainWindow, LorsaRa.UI.WPF.MVVM.Helper.Convert(data), LorsaRa.UI.WPF.MVVM.Helper.Convert(effects));
				}
				catch(Exception exc)
				{
					ApplicationLog.Instance.AddException(exc);
				} // try-catch
			}
			);

			navigationService.SetNavigation<ApplicationErrorViewModel>(
				( viewmodel) =>
				{
					// The error dialog is owned by the current window and cannot be resized. The
					// comparison with true turns a dialog closed without a result (null) into
					// false.
					AutoCenterWindow win = LorsaRa.UI.WPF.Helper.CreateWindow<AutoCenterWindow>(new ViewHost(viewmodel), LorsaRa.UI.WPF.Helper.GetCurrentWindow());
					LorsaRa.UI.WPF.MVVM.Helper.SetupWindow(viewmodel, win);
					win.ResizeMode = ResizeMode.NoResize;
					return win.ShowDialog() == true;
				} // lambda
			);

			navigationService.SetNavigation<UpdateViewModel>(
				( viewmodel) =>
                {
					// close any windows that are owned by Application.Current.MainWindow, such as login dialog
					// This is neccessary because the window is not shown as last window due the progress dialog
					foreach (Window w in Application.Current.MainWindow.OwnedWindows.OfType<Window>().ToArray())
						w.Close();

                    // The update notice is titled from the "UpdateAvailable" resource. Owned
                    // windows were closed first so this window ends up in front. The handler
                    // returns true however the dialog was closed.
                    AutoCenterWindow win = LorsaRa.UI.WPF.Helper.CreateWindow<AutoCenterWindow>(new ViewHost(viewmodel), 
						LorsaRa.Common.Collections.ResourceValue<string>.GetValue("UpdateAvailable"));
                    win.MinWidth = 400;
					win.Background = Brushes.White;
					win.ShowDialog();
                    return true;
				} // lambda
			);

            // Open wellcome screen to configure installation
            navigationService.SetNavigation<CalreLor.Core.WellcomeWizard.Data>(
				( data) =>
                {
					// The welcome wizard runs in a fixed 970 by 600 borderless wizard window, with
					// controls from WelcomeWizardControlsTemplateKey.
					AutoCenterWindow win = LorsaRa.UI.WPF.Helper.CreateWindow<AutoCenterWindow>(
						new LorsaRa.UI.WPF.Wizard.Wizard
						{
							Width = 970,
							Height = 600,
							Data = data,
							WizardControlTemplate = Application.Current.FindResource(WelcomeWizardControlsTemplateKey) as DataTemplate
						});

					win.AutoCenterOnlyAfterLoaded = true;
					win.WindowStyle = WindowStyle.None;
					win.ResizeMode = ResizeMode.NoResize;
					// The main window is hidden while the modal wizard runs, so only the wizard is
					// visible.
					Application.Current.MainWindow.Visibility = Visibility.Hidden;
					win.ShowDialog();

					// shutdown program, if the installation Id has not become valid
					if (String.IsNullOrEmpty(CalreLor.Core.Properties.Settings.Default.InstallId))
						Application.Current.Shutdown();

					// Shows the main window again after the wizard closes. When the install id is
					// still empty, Shutdown has already been requested just above.
					Application.Current.MainWindow.Visibility = Visibility.Visible;
					return true;
				} // lambda
			);

			navigationService.SetNavigation<DownloadProgressViewModel>(
				( data) => 
				{
					// The progress view uses the named "DownloadProgressViewModelTemplate" from
					// CalreLorInitialization's resources, not the implicit template for the view
					// model type.
					ViewHost viewHost = new ViewHost(data)
					{
						ContentTemplate = LorsaRa.UI.WPF.Helper.FindDataTemplate(typeof(CalreLorInitialization), "DownloadProgressViewModelTemplate")
					};

					// A modeless, borderless window that does not appear in the taskbar. The main
					// window stays disabled while it is open, and the Closed handler reverses
					// that.
					Window win = LorsaRa.UI.WPF.Helper.CreateWindow<AutoCenterWindow>(viewHost);
					win.ShowInTaskbar = false;
					win.WindowStyle = WindowStyle.None;
					win.ResizeMode = ResizeMode.NoResize;
					win.Closed += (s, e) =>
					{
						// The null-conditional check covers the case where the application or its
						// main window no longer exists when the progress window closes.
						if (Application.Current?.MainWindow != null)
						{
							Application.Current.MainWindow.IsEnabled = true;
							Application.Current.MainWindow.Focus();
						} // if
					};

					win.Show();
					// The main window is disabled after Show, so the progress window is already
					// open and is not affected. The Closed handler above re-enables the main
					// window and gives it focus.
					Application.Current.MainWindow.IsEnabled = false;
					return true;
				} // lambda
			);   

            navigationService.SetNavigation<CalreLor.Core.Project.RenderWindowViewModel>(
				( viewmodel) => 
                {
                    // A plain Window with no owner and manual size and startup location. Its
                    // position and size are stored and restored under the key
                    // "RenderWindowViewModel".
                    Window win = LorsaRa.UI.WPF.Helper.CreateWindow<Window>(
                        new ViewHost(viewmodel), null, true, 0, 0, 
                        ResizeMode.CanResizeWithGrip, WindowStyle.SingleBorderWindow, 
						SizeToContent.Manual, WindowStartupLocation.Manual);

					WindowStatePersistor.RegisterWindowStatePersistence(win, "RenderWindowViewModel");
                    LorsaRa.UI.WPF.MVVM.Helper.SetupWindow(viewmodel, win);
					// Closing the window directly also runs OnWindowClosed, which navigates the
					// view model back.
					win.Closed += OnWindowClosed;
					LorsaRa.UI.WPF.MVVM.Helper.EnsureShortcutsWork(win);
					// The render window is modeless, so the handler returns true right away.
					win.Show();
					return true;
                } // lambda
            );

			navigationService.SetNavigation<CustomProductWizard.Data>(
				( viewModel) =>
				{
					// The custom product dialog is owned by the current window, and ShowDialog's
					// nullable result is passed back unchanged.
					AutoCenterWindow win = LorsaRa.UI.WPF.Helper.CreateWindow<AutoCenterWindow>(new ViewHost(viewModel), LorsaRa.UI.WPF.Helper.GetCurrentWindow());
					LorsaRa.UI.WPF.MVVM.Helper.SetupWindow(viewModel, win);
					return win.ShowDialog();
				} // lambda
			);

			navigationService.SetNavigation<AboutWizard.Data>(
				( d) =>
				{
					// The About wizard uses controls from AboutWizardControlsTemplateKey, a title
					// from the "CommandHelper_AboutCommand" resource, no icon, and the current
					// window as owner.
					AutoCenterWindow win = LorsaRa.UI.WPF.Helper.CreateWindow<AutoCenterWindow>(
						new LorsaRa.UI.WPF.Wizard.Wizard
						{
							Data = d,
							WizardControlTemplate = Application.Current.FindResource(AboutWizardControlsTemplateKey) as DataTemplate
						},
						LorsaRa.Common.Collections.ResourceValue<string>.GetValue("CommandHelper_AboutCommand"),
						null, LorsaRa.UI.WPF.Helper.GetCurrentWindow());

					return win.ShowDialog();
				} // lambda
			);

			navigationService.SetNavigation<ExcelExportViewModel>(
				( viewModel) =>
				{
					// The Excel export dialog sizes itself to its content and cannot be resized.
					// The positions table and login handlers below follow the same pattern.
					AutoCenterWindow win = LorsaRa.UI.WPF.Helper.CreateWindow<AutoCenterWindow>(new ViewHost(viewModel));
					LorsaRa.UI.WPF.MVVM.Helper.SetupWindow(viewModel, win);
					win.ResizeMode = ResizeMode.NoResize;
					win.SizeToContent = SizeToContent.WidthAndHeight;
					return win.ShowDialog();
				} // lambda
			);

			navigationService.SetNavigation<CalreLor.Core.Report.PositionsTableViewModel>(
				( viewModel) =>
				{
					AutoCenterWindow win = LorsaRa.UI.WPF.Helper.CreateWindow<AutoCenterWindow>(new ViewHost(viewModel));
					LorsaRa.UI.WPF.MVVM.Helper.SetupWindow(viewModel, win);
					win.ResizeMode = ResizeMode.NoResize;
					win.SizeToContent = SizeToContent.WidthAndHeight;
					return win.ShowDialog();
				} // lambda
			);

			navigationService.SetNavigation<LoginDialogViewModel>(
				( viewModel) =>
				{
					AutoCenterWindow win = LorsaRa.UI.WPF.Helper.CreateWindow<AutoCenterWindow>(new ViewHost(viewModel));
					LorsaRa.UI.WPF.MVVM.Helper.SetupWindow(viewModel, win);
					win.ResizeMode = ResizeMode.NoResize;
					win.SizeToContent = SizeToContent.WidthAndHeight;
					return win.ShowDialog();
				} // lambda
			);

            navigationService.SetNavigation<ApplicationSettingsViewModel>(
				( data) =>
                {
                    ApplicationSettingsViewModel viewModel = data;
					// The minimum height is 600 or the screen height minus 150, whichever is
					// smaller. For example, a 700-pixel-high screen gives 550, and a 1080-pixel
					// screen keeps 600.
					var screenSize = LorsaRa.UI.WPF.Helper.GetScreenBounds(LorsaRa.UI.WPF.Helper.GetCurrentWindow());
					var optimalHeight = Math.Min(600, screenSize.Height - 150);
					AutoCenterWindow win = LorsaRa.UI.WPF.Helper.CreateWindow<AutoCenterWindow>(
						new ViewHost(viewModel) { MinWidth = 400, MinHeight = optimalHeight });
					
					LorsaRa.UI.WPF.MVVM.Helper.SetupWindow(viewModel, win);
					win.ResizeMode = ResizeMode.NoResize;
					// Centering waits for Loaded, once the content has set the window's real size.
					win.AutoCenterOnlyAfterLoaded = true;
					return win.ShowDialog();
				} // lambda
			);

            navigationService.SetNavigation<CalreLor.Core.ProductsUpdateWizard.ProductsUpdateViewModel>(
				( data) =>
                {
					var viewModel = data;
					var screenSize = LorsaRa.UI.WPF.Helper.GetScreenBounds(LorsaRa.UI.WPF.Helper.GetCurrentWindow());
					// Uses the same minimum-height rule as the settings dialog. The maximum size
					// is also capped at 90 percent of the screen, so a 1920 by 1080 screen allows
					// at most 1728 by 972.
					var optimalHeight = Math.Min(600, screenSize.Height - 150);
					AutoCenterWindow win = LorsaRa.UI.WPF.Helper.CreateWindow<AutoCenterWindow>(
						new ViewHost(viewModel) { MaxWidth = screenSize.Width * 0.9, MaxHeight = screenSize.Height * 0.9, MinWidth = 400, MinHeight = optimalHeight }
					);
					win.ResizeMode = ResizeMode.NoResize;
					win.AutoCenterOnlyAfterLoaded = true;
					LorsaRa.UI.WPF.MVVM.Helper.SetupWindow(viewModel, win);
					return win.ShowDialog();
				} // lambda
			);

            navigationService.SetNavigation<CalreLor.Core.Report.FrontViewOrientationViewModel>(
				( viewModel) =>
				{
					// The front view orientation and product wizard dialogs use the default window
					// setup, with no size or resize changes.
					AutoCenterWindow win = LorsaRa.UI.WPF.Helper.CreateWindow<AutoCenterWindow>(new ViewHost(viewModel));
					LorsaRa.UI.WPF.MVVM.Helper.SetupWindow(viewModel, win);
					return win.ShowDialog();
				} // lambda
			);

			navigationService.SetNavigation<ProductWizard.Data>(
				( viewModel) =>
				{
					AutoCenterWindow win = LorsaRa.UI.WPF.Helper.CreateWindow<AutoCenterWindow>(new ViewHost(viewModel));
					LorsaRa.UI.WPF.MVVM.Helper.SetupWindow(viewModel, win);
					return win.ShowDialog();
				} // lambda
			);

			// configure the heating 
			navigationService.SetNavigation<TemperatureCalculations.CalculationViewModel>(
				( d) =>
                {
					TemperatureCalculations.CalculationViewModel viewModel = d;
                    // The temperature rise wizard gets a title from a resource, the current window
                    // as owner, and controls from TemperatureCalculationsControlsTemplateKey.
                    AutoCenterWindow win = LorsaRa.UI.WPF.Helper.CreateWindow<AutoCenterWindow>(
						new LorsaRa.UI.WPF.Wizard.Wizard 
						{ 
							ViewModel = viewModel,
							WizardControlTemplate = Application.Current.FindResource(TemperatureCalculationsControlsTemplateKey) as DataTemplate 
						},
						LorsaRa.Common.Collections.ResourceValue<string>.GetValue("TemperatureRiseCalculation"), null, 
						LorsaRa.UI.WPF.Helper.GetCurrentWindow(), true, 0, 0,
						ResizeMode.NoResize, WindowStyle.SingleBorderWindow,
						SizeToContent.Manual, WindowStartupLocation.CenterScreen);

                    win.AutoCenterOnlyAfterLoaded = true;
                    // The name "TemperatureCalculation" gives this window an identifier that
                    // name-based window lookups can match.
                    win.Name = "TemperatureCalculation";

					var screenBounds = LorsaRa.UI.WPF.Helper.GetScreenBounds(LorsaRa.UI.WPF.Helper.GetCurrentWindow());
					// The preferred size is 850 by 730, reduced to 95 percent of the screen when
					// the screen is smaller. On a 1366 by 768 screen, the width stays 850 and the
					// height becomes 729.6.
					win.Width = Math.Min(850, screenBounds.Width * 0.95);
					win.Height = Math.Min(730, screenBounds.Height * 0.95);
					win.SizeToContent = SizeToContent.Manual;
					win.MaxHeight = screenBounds.Height * 0.95;
					// Resizing is turned on only after the size has been set, and MaxHeight keeps
					// the user from growing the window past 95 percent of the screen height.
					win.ResizeMode = ResizeMode.CanResize;
                    return win.ShowDialog();
				} // lambda
			);

			navigationService.SetNavigation<ShowPropertiesWizard.Data>(
				( vm) => 
				{
					// The window is created without content, a properties title and the
					// "ShowDetails" icon, owned by the main window. The wizard is assigned as
					// content afterwards.
					AutoCenterWindow win = LorsaRa.UI.WPF.Helper.CreateWindow<AutoCenterWindow>(null, 
						LorsaRa.Common.Collections.ResourceValue<string>.GetValue("Properties"), 
						IconProvider.Instance.GetIcon("ShowDetails", 16), Application.Current.MainWindow);

                    win.AutoCenterOnlyAfterLoaded = true;
					win.ResizeMode = ResizeMode.NoResize;
					var sz = LorsaRa.UI.WPF.Helper.GetScreenBounds(LorsaRa.UI.WPF.Helper.GetCurrentWindow());

					var wiz = new LorsaRa.UI.WPF.Wizard.Wizard()
					{
						Data = vm,
						WizardControlTemplate = Application.Current.FindResource(ShowPropertiesWizardControlsTemplateKey) as DataTemplate
					};

					win.Content = wiz;
					win.MaxHeight = sz.Height * 0.9;
					win.MaxWidth = 600;
					// When the window loads, its measured width is fixed and sizing switches to
					// height only. Later content changes can then grow or shrink the height, up to
					// 90 percent of the screen, without changing the width. The resize grip
					// appears only at this point. The sender is the window itself, because the
					// handler is attached to its Loaded event.
					win.Loaded += delegate (object s, RoutedEventArgs e)
					{
						var sourceWindow = s as Window;
						win.Width = win.ActualWidth;
						sourceWindow.SizeToContent = SizeToContent.Height;
						sourceWindow.ResizeMode = ResizeMode.CanResizeWithGrip;
					};
					return win.ShowDialog();
				} // lambda
			);

			navigationService.SetNavigation<TemperatureCalculations.CablePropertiesViewModel>(
				( vm) =>
				{
					// The cable dialog returns true only when its DialogResult is true. The
					// output-load dialog below does the same.
					AutoCenterWindow win = LorsaRa.UI.WPF.Helper.CreateWindow<AutoCenterWindow>(new ViewHost(vm),
						LorsaRa.Common.Collections.ResourceValue<string>.GetValue("AddCable"),
						IconProvider.Instance.GetIcon("Add", 16), LorsaRa.UI.WPF.Helper.GetCurrentWindow());

					return win.ShowDialog() == true;
				} // lambda
			);

			navigationService.SetNavigation<AddLoadWizard.ViewModel>(
				( vm) =>
				{
					AutoCenterWindow win = LorsaRa.UI.WPF.Helper.CreateWindow<AutoCenterWindow>(new ViewHost(vm),
						LorsaRa.Common.Collections.ResourceValue<string>.GetValue("AddOutputLoad"),
						IconProvider.Instance.GetIcon("Add", 16), LorsaRa.UI.WPF.Helper.GetCurrentWindow());

					return win.ShowDialog() == true;
				} // lambda
			);

			navigationService.SetNavigation<AddGeneralSymbolWizard.Data>(
				( vm) =>
				{
					var viewHost = new ViewHost(vm);
					// The symbol dialog is owned by the current window. Its maximum size is the
					// smaller of 90 percent of the screen and 600 high by 500 wide. On a 1024 by
					// 600 screen that gives 540 by 500.
					var win = LorsaRa.UI.WPF.Helper.CreateWindow<AutoCenterWindow>(viewHost, LorsaRa.UI.WPF.Helper.GetCurrentWindow());
					LorsaRa.UI.WPF.MVVM.Helper.SetupWindow(vm, win);
					var screenBounds = LorsaRa.UI.WPF.Helper.GetScreenBounds(LorsaRa.UI.WPF.Helper.GetCurrentWindow());
					win.Content = viewHost;
					win.MaxHeight = Math.Min(screenBounds.Height * 0.9, 600);
					win.MaxWidth = Math.Min(screenBounds.Width * 0.9, 500);
					return win.ShowDialog() == true;
				} // lambda
			);

			navigationService.SetNavigation<NameInputViewModel>(
				( vm) =>
				{
					AutoCenterWindow win = LorsaRa.UI.WPF.Helper.CreateWindow<AutoCenterWindow>(new ViewHost(vm),
						LorsaRa.UI.WPF.Helper.GetCurrentWindow());

					// Uses the same 600 by 500 cap as the symbol dialog. Here SetupWindow runs
					// after the limits are set, not before.
					var screenBounds = LorsaRa.UI.WPF.Helper.GetScreenBounds(LorsaRa.UI.WPF.Helper.GetCurrentWindow());
					win.MaxHeight = Math.Min(screenBounds.Height * 0.9, 600);
					win.MaxWidth = Math.Min(screenBounds.Width * 0.9, 500);
					LorsaRa.UI.WPF.MVVM.Helper.SetupWindow(vm, win);
					return win.ShowDialog() == true;
				} // lambda
			);

			navigationService.SetNavigation<AutomaticNumbering.ViewModel>(
				(vm) =>
				{
					AutoCenterWindow win = LorsaRa.UI.WPF.Helper.CreateWindow<AutoCenterWindow>(new ViewHost(vm));
					LorsaRa.UI.WPF.MVVM.Helper.SetupWindow(vm, win);
					// Uses the same size cap as the symbol and name dialogs, with no owner passed.
					var screenBounds = LorsaRa.UI.WPF.Helper.GetScreenBounds(LorsaRa.UI.WPF.Helper.GetCurrentWindow());
					win.MaxHeight = Math.Min(screenBounds.Height * 0.9, 600);
					win.MaxWidth = Math.Min(screenBounds.Width * 0.9, 500);
					return win.ShowDialog() == true;
				} // lambda
			);

			navigationService.SetNavigation<BusbarSearchViewModel>(
				( vm) =>
				{
					// The busbar search runs inside a wizard with controls from
					// ComponentSearchWizardControlsTemplateKey. The template is assigned after the
					// window has been created.
					var wizard = new LorsaRa.UI.WPF.Wizard.Wizard();
					wizard.Data = vm;
					var title = LorsaRa.Common.Collections.ResourceValue<string>.GetValue("AddBusbar");
					AutoCenterWindow win = LorsaRa.UI.WPF.Helper.CreateWindow<AutoCenterWindow>(wizard, title, null, LorsaRa.UI.WPF.Helper.GetCurrentWindow());
					wizard.WizardControlTemplate = Application.Current.FindResource(ComponentSearchWizardControlsTemplateKey) as DataTemplate;
					win.ResizeMode = ResizeMode.CanResize;
					win.SizeToContent = SizeToContent.Manual;
					// The height comes from the main window, not from the screen. A main window
					// 900 pixels high gives an 810-pixel dialog, and the width is fixed at 600.
					win.Height = Application.Current.MainWindow.Height * 0.9;
					win.Width = 600;
					win.AutoCenterOnlyAfterLoaded = true;
					return win.ShowDialog();
				} // lambda
			);

			navigationService.SetNavigation<AddBusbarViewModel>(
				( vm) =>
				{
					// A dialog titled "AddBusbar" and owned by the current window. Its nullable
					// result is returned as is.
					AutoCenterWindow win = LorsaRa.UI.WPF.Helper.CreateWindow<AutoCenterWindow>(new ViewHost(vm),
						LorsaRa.Common.Collections.ResourceValue<string>.GetValue("AddBusbar"), null, LorsaRa.UI.WPF.Helper.GetCurrentWindow());

					return win.ShowDialog();
				} // lambda
			);

			// Search a component
			navigationService.SetNavigation<CalreLor.Core.ComponentSearchWizard.Data>(
				( vm) =>
                {
					CalreLor.Core.ComponentSearchWizard.Data viewModel = vm;
                    // The component search dialog uses the same 600-wide layout, with a height of
                    // 90 percent of the main window.
                    AutoCenterWindow win = LorsaRa.UI.WPF.Helper.CreateWindow<AutoCenterWindow>(new ViewHost(viewModel));
					LorsaRa.UI.WPF.MVVM.Helper.SetupWindow(viewModel, win);
					win.ResizeMode = ResizeMode.CanResize;
					win.SizeToContent = SizeToContent.Manual;
                    win.Height = Application.Current.MainWindow.Height * 0.9;
                    win.Width = 600;
					win.AutoCenterOnlyAfterLoaded = true;
					return win.ShowDialog();
				} // lambda
			);

			// Search a cabinet
			navigationService.SetNavigation<CabinetSearchViewModel>(
				( vm) =>
                {
					var wizard = new LorsaRa.UI.WPF.Wizard.Wizard();
					wizard.Data = vm;
					// The title is "AddCabinet" when no cabinet is being replaced and
					// "ReplaceCabinet" otherwise.
					var title = vm.ReplacedCabinet.IsNull() ?
						LorsaRa.Common.Collections.ResourceValue<string>.GetValue("AddCabinet") :
						LorsaRa.Common.Collections.ResourceValue<string>.GetValue("ReplaceCabinet");

					AutoCenterWindow win = LorsaRa.UI.WPF.Helper.CreateWindow<AutoCenterWindow>(wizard, title, null, LorsaRa.UI.WPF.Helper.GetCurrentWindow());
					// ControlsTemplateKey is the resource key built from
					// "CabinetSearchControlTemplate".
					wizard.WizardControlTemplate = Application.Current.FindResource(ControlsTemplateKey) as DataTemplate;
					win.ResizeMode = ResizeMode.CanResize;
					win.SizeToContent = SizeToContent.Manual;
					win.Height = Application.Current.MainWindow.Height * 0.9;
					win.Width = 600;
					win.AutoCenterOnlyAfterLoaded = true;
					return win.ShowDialog();
				} // lambda
			);

			// Component Replace
			navigationService.SetNavigation<CalreLor.Core.ComponentReplaceWizard.Data>(
				( vm) =>
                {
					CalreLor.Core.ComponentReplaceWizard.Data viewModel = vm;
                    // The component replace dialog is owned by the current window and has the same
                    // 600-wide layout, 90 percent of the main window's height. SetupWindow is
                    // called after the layout values are set.
                    AutoCenterWindow win = LorsaRa.UI.WPF.Helper.CreateWindow<AutoCenterWindow>(new ViewHost(viewModel), LorsaRa.UI.WPF.Helper.GetCurrentWindow());
                    win.ResizeMode = ResizeMode.CanResize;
                    win.SizeToContent = SizeToContent.Manual;
                    win.Height = Application.Current.MainWindow.Height * 0.9;
                    win.Width = 600;
					win.AutoCenterOnlyAfterLoaded = true;
					LorsaRa.UI.WPF.MVVM.Helper.SetupWindow(viewModel, win);
					return win.ShowDialog();
				} // lambda
			);

			// Configure the cabinet settings
			navigationService.SetNavigation<CabinetPropertiesWizard.Data>(
				( viewModel) =>
                {
                    // The cabinet properties dialog sizes its width to content between 500 and 600
                    // and starts 700 high. The user can still resize it.
                    AutoCenterWindow win = LorsaRa.UI.WPF.Helper.CreateWindow<AutoCenterWindow>(new ViewHost(viewModel));
					win.MaxWidth = 600;

                    LorsaRa.UI.WPF.MVVM.Helper.SetupWindow(viewModel, win);
                    win.Name = "CabinetProperties";
                    win.MinWidth = 500;
					win.Height = 700;
                    win.ResizeMode = ResizeMode.CanResize;
                    win.SizeToContent = SizeToContent.Width;
					win.AutoCenterOnlyAfterLoaded = true;
					return win.ShowDialog();
				} // lambda
			);

			navigationService.SetNavigation<CabinetPropertiesWizard.AddTemplateDataViewModel>(
				( vm) =>
				{
					CabinetPropertiesWizard.AddTemplateDataViewModel viewModel = vm;
					// The template dialog sizes itself to its content, cannot be resized, and is
					// centered once loaded.
					AutoCenterWindow win = LorsaRa.UI.WPF.Helper.CreateWindow<AutoCenterWindow>(new ViewHost(viewModel));
					LorsaRa.UI.WPF.MVVM.Helper.SetupWindow(viewModel, win);
					win.ResizeMode = ResizeMode.NoResize;
					win.SizeToContent = SizeToContent.WidthAndHeight;
					win.AutoCenterOnlyAfterLoaded = true;
					return win.ShowDialog();
				} // lambda
			);

			navigationService.SetNavigation<CabinetPropertiesWizard.AddHeatingPopupViewModel>(
				(vm) =>
				{
					// The heating popup is a transparent, borderless window that does not appear
					// in the taskbar and sizes itself to its content. It is placed by hand instead
					// of being centered.
					Window win = new Window();
					win.Background = Brushes.Transparent;

                    CabinetPropertiesWizard.AddHeatingPopupViewModel viewModel = vm;
					win.Content = new ViewHost(viewModel);
					win.ShowInTaskbar = false;
					win.AllowsTransparency = true;
					win.WindowStartupLocation = WindowStartupLocation.Manual;
					win.WindowStyle = WindowStyle.None;
					win.SizeToContent = SizeToContent.WidthAndHeight;
					// Looks up the window named by the view model's WindowName.
					var observedWindow = LorsaRa.UI.WPF.Helper.GetWindow(viewModel.WindowName);
					// When no window is found, the popup has no owner and keeps WPF's default
					// position.
					if (observedWindow != null)
                    {
						viewModel.ObservedWindow = observedWindow;
						win.Owner = observedWindow;
						// The popup's Left and Top come from an offset computed against the
						// observed window.
						var offset = CabinetPropertiesWizard.AddHeatingPopupViewModel.GetMinAmbientTemperaturePropertyOffset(observedWindow);
						win.Left = offset.X;
						win.Top = offset.Y;
						// Stores the popup on the owner's Tag, so code holding the owner can reach
						// the popup.
						observedWindow.Tag = win;
					} 

					// The popup is modeless, so the handler returns true as soon as it is shown.
					win.Show();
					return true;
				} // lambda
			);

			navigationService.SetNavigation<CalreLor.Core.Project.SchemeBlockEditorViewModel>(
				( vm) =>
				{
					// The scheme block editor opens as a 600 by 500 window that can be resized
					// with a grip, titled from the "EditBlock" resource. The front view block
					// editor below is set up the same way.
					AutoCenterWindow win = LorsaRa.UI.WPF.Helper.CreateWindow<AutoCenterWindow>(new ViewHost(vm));
					win.Title = LorsaRa.Common.Collections.ResourceValue<string>.GetValue("EditBlock");
					win.Width = 600;
					win.Height = 500;
					win.ResizeMode = ResizeMode.CanResizeWithGrip;
					win.SizeToContent = SizeToContent.Manual;
					win.AutoCenterOnlyAfterLoaded = true;
					return win.ShowDialog();
				} // lambda
			);

			navigationService.SetNavigation<CalreLor.Core.Project.FrontViewBlockEditorViewModel>(
				( vm) =>
				{
					AutoCenterWindow win = LorsaRa.UI.WPF.Helper.CreateWindow<AutoCenterWindow>(new ViewHost(vm));
					win.Title = LorsaRa.Common.Collections.ResourceValue<string>.GetValue("EditBlock");
					win.Width = 600;
					win.Height = 500;
					win.ResizeMode = ResizeMode.CanResizeWithGrip;
					win.SizeToContent = SizeToContent.Manual;
					win.AutoCenterOnlyAfterLoaded = true;
					return win.ShowDialog();
				} // lambda
			);

			navigationService.SetNavigation<CalreLor.Core.Report.LabelPrint.LabelPrintViewModel>(
				( vm) =>
				{
					// The label print dialog sizes itself to content and cannot be resized. The
					// comparison with true makes a dialog closed without a result count as false.
					AutoCenterWindow win = LorsaRa.UI.WPF.Helper.CreateWindow<AutoCenterWindow>(new ViewHost(vm), LorsaRa.UI.WPF.Helper.GetCurrentWindow());
					LorsaRa.UI.WPF.MVVM.Helper.SetupWindow(vm, win);
					win.Title = LorsaRa.Common.Collections.ResourceValue<string>.GetValue("PrintLabels");
					win.ResizeMode = ResizeMode.NoResize;
					win.SizeToContent = SizeToContent.WidthAndHeight;
					return win.ShowDialog() == true;
				} // lambda
			);

			navigationService.SetNavigation<CalreLor.Core.SchemeDrafting.SchemeDraftingViewModel>(
				( viewModel) =>
                {
                    // The scheme drafting and main fuse connection dialogs are owned by the
                    // current window and sized to their content.
                    AutoCenterWindow win = LorsaRa.UI.WPF.Helper.CreateWindow<AutoCenterWindow>(new ViewHost(viewModel), LorsaRa.UI.WPF.Helper.GetCurrentWindow());
					LorsaRa.UI.WPF.MVVM.Helper.SetupWindow(viewModel, win);
					win.ResizeMode = ResizeMode.NoResize;
					win.SizeToContent = SizeToContent.WidthAndHeight;
					return win.ShowDialog();
				} // lambda
			);

            navigationService.SetNavigation<CalreLor.Core.SchemeDrafting.MainFuseConnectionsViewModel>(
				( viewModel) =>
                {
                    AutoCenterWindow win = LorsaRa.UI.WPF.Helper.CreateWindow<AutoCenterWindow>(new ViewHost(viewModel), LorsaRa.UI.WPF.Helper.GetCurrentWindow());
					LorsaRa.UI.WPF.MVVM.Helper.SetupWindow(viewModel, win);
					win.ResizeMode = ResizeMode.NoResize;
					win.SizeToContent = SizeToContent.WidthAndHeight;
					return win.ShowDialog();
				} // lambda
			);

			navigationService.SetNavigation<CalreLor.Core.Project.AutoDeployViewModel>(
				( viewModel) =>
                {
                    // The auto deploy dialog uses the default window setup.
                    AutoCenterWindow win = LorsaRa.UI.WPF.Helper.CreateWindow<AutoCenterWindow>(new ViewHost(viewModel));
					LorsaRa.UI.WPF.MVVM.Helper.SetupWindow(viewModel, win);
					return win.ShowDialog();
				} // lambda
			);

            navigationService.SetNavigation<ReportViewViewModel>(
                ( viewmodel) => 
                {
                    // The report view is shown as a Page inside the main window's navigation
                    // frame, not as a separate window.
                    Page page = new Page();

					// Runs the report setup only while _reportSettingsTemplate is still null. That
					// setup installs the report templates, the cancel-progress popup template and
					// the output color editor template.
					if (_reportSettingsTemplate == null) {
						WPFHelper.InitReportTemplates();
						viewmodel.ReportViewer.ProgressViewModelView = Application.Current.FindResource(new ComponentResourceKey(typeof(CalreLor.Core.Project.ProjectViewModel), "ReportCancelProgressPopupContentTemplate")) as DataTemplate;
						LorsaRa.Common.WPF.Metadata.AssigningEditorTemplate[ReportSettingsData.OutputColorProperty.Metadata] = ValueControl.CreateOutputColorTemplate();
					}
					viewmodel.ReportSettingsTemplate = _reportSettingsTemplate;
					// Shown as a page of the main window, so its Back goes back through the page's
					// navigation service (as a Window it would look for a window it is not the content of).
					viewmodel.NavigationConfiguration.NavigationType = LorsaRa.Common.MVVM.NavigationType.Page;

					// it is important to use a viewhost, otherwise the background
					// of the window does play a role.
					ViewHost vh = new ViewHost(viewmodel);
					vh.AutoClearViewModel = true;
					// The Loaded and Unloaded handlers change how the main window handles closing
					// and how close handlers are registered while the report is on screen.
					vh.Loaded += OnReportViewerLoaded;
					vh.Unloaded += OnReportViewerUnloaded;
					page.Content = vh;
					// With KeepAlive false, the page is not held in the navigation journal after
					// the user navigates away. Its Unloaded handler also clears its content.
					page.KeepAlive = false;
					page.Unloaded += OnPrintPreviewPageUnloaded;

                    // The navigation service comes from the main window's content as a
                    // MainPageBase. If the content is not one, or has no navigation service, the
                    // handler returns false without showing anything.
                    System.Windows.Navigation.NavigationService pageNavigationService = System.Windows.Navigation.NavigationService.GetNavigationService(Application.Current.MainWindow.Content as MainPageBase);
                    if (pageNavigationService == null) return false;
					// The handler returns Navigate's own result.
					return pageNavigationService.Navigate(page);
				} // lambda
			);
        } // InitNavigationService

        /// <summary>
        /// Closed handler for render windows. It unsubscribes itself, then calls NavigateBack on
        /// the hosted RenderWindowViewModel. It does nothing when the window does not host one or
        /// when the view model is already cleared.
        /// </summary>
        private static void OnWindowClosed(object sender, EventArgs e)
		{
			var win = sender as Window;
			win.Closed -= OnWindowClosed;
			var vm = (win.Content as ViewHost)?.ViewModel as CalreLor.Core.Project.RenderWindowViewModel;
			if (vm == null || vm.IsCleared)
				return;
			vm.NavigateBack();
		} // OnWindowClosed

		/// <summary>
		/// Resource keys owned by WPFHelper's type. A template is found only when the XAML declares
		/// the same owner type and key string. TemperatureCalculationsControlsTemplateKey uses the
		/// string "ControlsTemplateKey", while the field named ControlsTemplateKey uses
		/// "CabinetSearchControlTemplate".
		/// </summary>
		public static ComponentResourceKey AboutWizardControlsTemplateKey = new ComponentResourceKey(
			typeof(WPFHelper), "AboutWizard");

		public static ComponentResourceKey CabinetPropertiesWizardTemplatePropertyKey = new ComponentResourceKey(
			typeof(WPFHelper), "TemplatePropertyKey");

		public static ComponentResourceKey ComponentReplaceWizardControlsTemplateKey = new ComponentResourceKey(
			typeof(WPFHelper), "ComponentReplaceWizard");

		public static ComponentResourceKey ComponentSearchWizardControlsTemplateKey = new ComponentResourceKey(
			typeof(WPFHelper), "ComponentSearchControlTemplate");

		public static ComponentResourceKey CustomProductWizardControlsTemplateKey = new ComponentResourceKey(
			typeof(WPFHelper), "CustomProductWizardControlTemplate");

		public static ComponentResourceKey ShowPropertiesWizardControlsTemplateKey = new ComponentResourceKey(
			typeof(WPFHelper), "ShowPropertiesWizardControlTemplate");

		public static ComponentResourceKey TemperatureCalculationsControlsTemplateKey = new ComponentResourceKey(
			typeof(WPFHelper), "ControlsTemplateKey");

		public static ComponentResourceKey ControlsTemplateKey = new ComponentResourceKey(
			typeof(WPFHelper), "CabinetSearchControlTemplate");

		public static ComponentResourceKey WelcomeWizardControlsTemplateKey = new ComponentResourceKey(
			typeof(WPFHelper), "WelcomeWizardControlsTemplate");

		public static ComponentResourceKey ProductsUpdateWizardChangedItemTemplateKey = new ComponentResourceKey(
			typeof(WPFHelper), "ItemTemplateKey");

		#region public Properties
		/// <summary>
		/// Symbols are hidden when there is no view model or when the appearances contain the
		/// not-available marker node.
		/// </summary>
		public static IValueConverter CabinetSymbolsConverter = new DelegateConverter((v) =>
		{
			var model = v as CalreLor.Core.Project.ProductAppearanceViewModel;
			if (model == null)
				return Visibility.Collapsed;
			// Contains compares the appearances against the shared NotAvailableSceneNode marker.
			if (model.Appearances.Contains(CalreLor.Core.Project.ProductAppearanceViewModel.NotAvailableSceneNode))
				return Visibility.Collapsed;
			return Visibility.Visible;

		});

		/// <summary>
		/// Builds a new SymbolViewer around a 2D scene node for each conversion. Any other value,
		/// including null, gives null, so nothing is shown.
		/// </summary>
		public static IValueConverter SymbolSceneViewerConverter = new DelegateConverter((v) =>
		{
			var scene = v as ISceneNode<LorsaRa.Math.LinearAlgebra.Vector2>;
			if (scene != null)
			{
				var viewer = new AddGeneralSymbolWizard.SymbolViewer();
				viewer.Scene = scene;
				return viewer;
			} // if

			return null;
		});

		/// <summary>
		/// Looks up the display name under the key "Norm_&lt;value&gt;_Name", so "X" is looked up
		/// as "Norm_X_Name". Values that are not strings pass through unchanged. If the lookup
		/// throws or returns an empty string, the raw string is shown instead.
		/// </summary>
		public static IValueConverter NormNameConverter = new DelegateConverter((v) =>
		{
			string s = v as string;
			if (s == null)
				return v;
			string result = String.Empty;
			try
			{
				result = LorsaRa.Common.Collections.ResourceValue<string>.GetValue("Norm_" + s + "_Name");
			}
			catch
			{
				// may throw an exception, if resource is not present
			} // try-catch

			if (String.IsNullOrEmpty(result))
			{
				result = s;
			} // if

			return result;
		});

		/// <summary>
		/// Looks up the text under "Norm_&lt;value&gt;_Description". If the lookup throws, the
		/// original value is returned. An empty lookup result is returned as it is.
		/// </summary>
		public static IValueConverter NormDescriptionConverter = new DelegateConverter((v) =>
		{
			string s = v as string;
			if (v == null) return v;
			try
			{
				return LorsaRa.Common.Collections.ResourceValue<string>.GetValue("Norm_" + s + "_Description");
			}
			catch
			{
				// may throw an exception, if resource is not present
				return v;
			} // try-catch
		});

		/// <summary>
		/// Builds a new context menu for each conversion. The derived style binds each item's
		/// Visibility to its own IsEnabled, so items styled with it disappear while disabled
		/// instead of being greyed out. Values that are neither front view nor scheme view models
		/// give null, which means no menu.
		/// </summary>
		public static IValueConverter ContextMenuConverter = new DelegateConverter((v) =>
		{
			Style menuItemStyle = new Style(typeof(MenuItem), RoutedUICommandEx.MenuItemStyle);
			menuItemStyle.Setters.Add(new Setter(MenuItem.VisibilityProperty, new Binding("IsEnabled") { RelativeSource = new RelativeSource(RelativeSourceMode.Self), Converter = LorsaRa.Common.WPF.Converters.BoolToVisibilityConverter.Instance }));

			if (v is CalreLor.Core.Project.FrontViewViewModel)
			{
				return CreateFrontViewContextMenu(v as CalreLor.Core.Project.FrontViewViewModel, menuItemStyle);
			}
			else if (v is CalreLor.Core.Project.SchemeViewModel)
			{
				return CreateSchemeContextMenu(v as CalreLor.Core.Project.SchemeViewModel, menuItemStyle);
			}
			return null;
		});
		#endregion

		#region private Static members

		/// <summary>
		/// The front view menu is the shared menu plus TranslateEnclosures, which uses the normal
		/// menu item style.
		/// </summary>
		private static ContextMenu CreateFrontViewContextMenu(CalreLor.Core.Project.FrontViewViewModel viewModel, Style hideDisabledStyle)
		{
			ContextMenu contextMenu = CreateContextMenu(viewModel, hideDisabledStyle);
			contextMenu.Items.Add(new MenuItem { Command = viewModel.Commands.FirstOrDefault("TranslateEnclosures"), Style = RoutedUICommandEx.MenuItemStyle });
			return contextMenu;
		}  // CreateFrontViewContextMenu
		
		/// <summary>
		/// The items shared by front view and scheme menus, each command looked up by name.
		/// ShowDetails, Remove and ReplaceComponent receive the current scene selection as their
		/// parameter, and ReplaceComponent comes from the owning project view model. Only
		/// ShowPartList and HidePartList use the hide-when-disabled style.
		/// </summary>
		private static ContextMenu CreateContextMenu(CalreLor.Core.Project.ProjectViewViewModel viewModel, Style hideDisabledStyle)
		{
			return new ContextMenu
			{
				Items =
				{
					new MenuItem {Command = viewModel.Commands.FirstOrDefault("AutomaticNumbering"), Style = RoutedUICommandEx.MenuItemStyle},
					new MenuItem {Command = viewModel.Commands.FirstOrDefault("ShowDetails"), Style = RoutedUICommandEx.MenuItemStyle, CommandParameter = viewModel.Editor.SceneManager.SelectedNodes},
					new MenuItem {Command = viewModel.Commands.FirstOrDefault(CommandHelper.RemoveCommand.Name), Style = RoutedUICommandEx.MenuItemStyle, CommandParameter = viewModel.Editor.SceneManager.SelectedNodes},
					new MenuItem {Command = viewModel.ProjectViewModel.Commands.FirstOrDefault("ReplaceComponent"), Style = RoutedUICommandEx.MenuItemStyle, CommandParameter = viewModel.Editor.SceneManager.SelectedNodes},
					new MenuItem {Command = viewModel.Commands.FirstOrDefault("EditBlock"), Style = RoutedUICommandEx.MenuItemStyle},
					new MenuItem {Command = viewModel.Commands.FirstOrDefault("Translate"), Style = RoutedUICommandEx.MenuItemStyle},
					new MenuItem {Command = AppInitialization<CalreLorInitialization>.Instance.ProjectsViewModel.Commands.FirstOrDefault("ShowPartList"), Style = hideDisabledStyle} ,
					new MenuItem {Command = AppInitialization<CalreLorInitialization>.Instance.ProjectsViewModel.Commands.FirstOrDefault("HidePartList"), Style = hideDisabledStyle},
				}
			};
		}  // CreateContextMenu

		/// <summary>
		/// The scheme menu adds link, contact table and page-size commands to the shared items. The
		/// A4 and A3 entries are hidden while they are disabled.
		/// </summary>
		private static ContextMenu CreateSchemeContextMenu(CalreLor.Core.Project.SchemeViewModel viewModel, Style hideDisabledStyle)
		{
			ContextMenu contextMenu = CreateContextMenu( viewModel, hideDisabledStyle);
			contextMenu.Items.Add(new MenuItem { Command = viewModel.Commands.FirstOrDefault("CreateLinks"), Style = RoutedUICommandEx.MenuItemStyle });
			contextMenu.Items.Add(new MenuItem { Command = viewModel.Commands.FirstOrDefault("RemoveLinks"), Style = RoutedUICommandEx.MenuItemStyle });
			contextMenu.Items.Add(new MenuItem { Command = viewModel.Commands.FirstOrDefault("AddContactTable"), Style = RoutedUICommandEx.MenuItemStyle });
			contextMenu.Items.Add(new MenuItem { Command = viewModel.Commands.FirstOrDefault("ChangePageBorderSizeToA4"), Style = hideDisabledStyle });
			contextMenu.Items.Add(new MenuItem { Command = viewModel.Commands.FirstOrDefault("ChangePageBorderSizeToA3"), Style = hideDisabledStyle });
			return contextMenu;
		}  // CreateSchemeContextMenu

		/// <summary>
		/// Copies any enumerable into an array and adds NullRccb at the end, so [A, B] becomes [A,
		/// B, NullRccb]. A value that is not enumerable gives null.
		/// </summary>
		public static IValueConverter AppendNullItemConverter = new DelegateConverter((v) =>
		{
			var items = (v as IEnumerable);
			if (items == null) 
			{
				return null;
			} // if

			var result = new List<object>();
			foreach (var item in items) 
			{
				result.Add(item);
			} // foreach

			result.Add(NullRccb);
			return result.ToArray();
		}); // AppendNullItemConverter

		/// <summary>
		/// Two-way partner of AppendNullItemConverter. A null source value selects NullRccb, and
		/// selecting NullRccb writes null back to the source. The cast to object makes the
		/// comparison a reference comparison.
		/// </summary>
		public static IValueConverter SelectedItemConverter = new DelegateConverter((v) =>
		{
			if (v == null) return NullRccb;
			return v;
		}, (v) =>
		{
			if (v == (object)NullRccb) return null;
			return v;
		}); // SelectedItemConverter

		/// <summary>
		/// Position text for any Product, including NullRccb. Any other value gives null.
		/// </summary>
		public static IValueConverter PositionTextConverter = new DelegateConverter((v) =>
		{
			var product = v as LorsaRa.Products.Product;
			if (product != null)
			{
				return Helper.GetPositionText(product);
			} // if

			return null;
		}); // PositionTextConverter

		/// <summary>
		/// Joins the catalog number or name and the position text with " / ". NullRccb and values
		/// that are not products give null, so the placeholder row shows no text.
		/// </summary>
		public static IValueConverter CatalogNumberAndPositionTextConverter = new DelegateConverter((v) =>
		{
			var product = v as LorsaRa.Products.Product;
			if (product != null && !ReferenceEquals(product, NullRccb))
			{
				return Helper.GetCatalogNumberOrName(product) + " / " + Helper.GetPositionText(product);
			} // if

			return null;
		}); // CatalogNumberAndPostionTextConverter


		/// <summary>
		/// Shows each CabinetOrientation value as the resource text whose key is the enum name.
		/// CabinetSearchOptionsConverter below does the same for its enum.
		/// </summary>
		public static IValueConverter CabinetOrietationConverter = EnumToTextConverter.Create<CabinetOrientation>(
			name =>
			{
				return new LorsaRa.Common.Collections.ResourceValue<string>(name);
			});

		public static IValueConverter CabinetSearchOptionsConverter = EnumToTextConverter.Create<CabinetSearchViewModel.CabinetSearchOptions>(
			name =>
			{
				return new LorsaRa.Common.Collections.ResourceValue<string>(name);
			});

		/// <summary>
		/// Radio-button style binding between a PoleCount and a converter parameter. Toward the
		/// control it returns true when both are PoleCount and equal, and false otherwise. Back
		/// toward the source, a checked control writes the parameter, while an unchecked one
		/// returns DoNothing so the source keeps its value.
		/// </summary>
		public static IValueConverter NumberOfOutputsConverter = new DelegateConverter(
			// to setter property
			(v, p) =>
			{
				if (!(p is AddLoadWizard.PoleCount) || !(v is AddLoadWizard.PoleCount)) 
				{
					return false;
				} // if

				return ((AddLoadWizard.PoleCount)v == (AddLoadWizard.PoleCount)p);
			},
			// to Property
			(v, p) =>
			{
				return ((bool)v) ? p : Binding.DoNothing;
			}); // NumberOfOutputsConverter

		/// <summary>
		/// Non-MainFuseCurrent values leave the target untouched through Binding.DoNothing; every
		/// fuse current shows the element (MainFuseCurrent has no None).
		/// </summary>
		public static IValueConverter CalculationTypeToVisibilityConverter = new DelegateConverter((v, p) =>
		{
			if (!(v is TemperatureCalculations.CalculationData.MainFuseCurrent)) {
				return Binding.DoNothing;
			} // if

			return Visibility.Visible;
		}); // CalculationTypeToVisibilityConverter

		#endregion

		/// <summary>
		/// Adds condition editor templates to the application resources. Text conditions use
		/// TextConditionEditor in simple UI mode. Three ConditionWithCondition variants are shown
		/// through a ContentPresenter bound to their "Condition" member.
		/// </summary>
		public static void InitConditionTemplates() {
			ResourceDictionary resources = Application.Current.Resources;
			DataTemplate tmpl = LorsaRa.UI.WPF.Helper.CreateTemplate<TextCondition, TextConditionEditor>(TextConditionEditor.ConditionProperty, "");
			tmpl.VisualTree.SetValue(TextConditionEditor.SimpleUIProperty, true);
			LorsaRa.UI.WPF.Helper.Add(resources, tmpl);
			LorsaRa.UI.WPF.Helper.AddTemplate<ConditionWithCondition<IMultiCulture<string>, string>, ContentPresenter>(resources, ContentPresenter.ContentProperty, "Condition");
			LorsaRa.UI.WPF.Helper.AddTemplate<ConditionWithCondition<object, IMultiCulture<string>>, ContentPresenter>(resources, ContentPresenter.ContentProperty, "Condition");
			LorsaRa.UI.WPF.Helper.AddTemplate<ConditionWithCondition<object, string>, ContentPresenter>(resources, ContentPresenter.ContentProperty, "Condition");
		} // InitConditionTemplates
		
		/// <summary>
		/// Replaces the assumed loading factor editor with an up/down editor, but only when its
		/// StepChange metadata is not zero. The editor steps by a fixed 0.05, whatever StepChange
		/// holds, and does not handle Enter.
		/// </summary>
		public static void SetAssumedLoadingFactorTemplate()
		{
			var m = TemperatureCalculations.CalculationData.AssumedLoadingFactorProperty.Metadata;
			if (LorsaRa.Common.Metadata.StepChange[m] == 0.0)
			{
				return; // no custom UI
			} // if

			var binding = ValueControl.CreateAssigningEditorBinding(null);
			var template = LorsaRa.UI.WPF.MVVM.Helper.CreateViewHostTemplate<double>(null, binding, (host, value) =>
			{
				UpDownDoubleViewModel result = new UpDownDoubleViewModel();
				result.Model = value;
				result.Step = 0.05;
				result.HandlesEnter = false;
				return result;
			});

			LorsaRa.Common.WPF.Metadata.AssigningEditorTemplate[m] = template;
		} // SetAssumedLoadingFactorTemplate

		public static void InitIcons()
		{
			// Loads bitmap icons from the assembly's "data/icons/" folder, then the icons in the
			// Icons.xaml dictionary. The aliases let more command names reuse an existing icon;
			// for example, "SaveAs" uses the "Save" icon. "Remove" gets aliases in two separate
			// calls.
			LorsaRa.UI.WPF.IconProvider.Instance.InitBitmapIcons(typeof(CalreLorInitialization).Assembly, "data/icons/");
			ResourceDictionary iconResources = new ResourceDictionary()
			{
				Source = new Uri("pack://application:,,,/CalreLor.Core.WPF;component/Themes/Icons.xaml")
			};
			IconProvider.Instance.InitResourceIcons(iconResources, -1);
			IconProvider.Instance.AddAliases("Print", "PrintLabels");
			IconProvider.Instance.AddAliases("Save", "SaveAs");
			IconProvider.Instance.AddAliases("Close", "Clear");
			IconProvider.Instance.AddAliases("Settings", "Edit");
			IconProvider.Instance.AddAliases("Add", "AddProductsToProject", "AddCustomProduct", "AddMultiplePieces", "AddSceneNode", "AddCabinet");
			IconProvider.Instance.AddAliases("Remove", "RemoveFromFavorited", "RemoveGroup");
			IconProvider.Instance.AddAliases("FavoritedProductsOff", "AddToFavorited");
			IconProvider.Instance.AddAliases("Remove", "DeleteTemplate", "RemoveBusbar", "RemoveCable");
		} // InitIcons

		// initialize Frontview Rendering Backend
		public static void InitRenderWindowFactory() {
			// Registers the 2D renderers by name: "Report" and "ReportFrontView" use the WPF
			// report renderer. The default is first set to the report renderer and then replaced
			// by the SymbolViewer renderer, which draws texts. If Direct3D 9 is supported, both
			// the 2D and 3D defaults switch to the D3D9 backend. Otherwise, Direct3D 11 support
			// only sets a flag, and the 3D default is not assigned here.
			var FactoryInstance_2D = RenderWindowFactory<LorsaRa.Math.LinearAlgebra.Vector2>.Instance;
			var FactoryInstance_3D = RenderWindowFactory<LorsaRa.Math.LinearAlgebra.Vector3>.Instance;
			Project.WpfRenderingBackend.Init();
			// The chained assignment sets the "Report" entry and the 2D default to the same
			// factory.
			FactoryInstance_2D.Implementations["Report"] = FactoryInstance_2D.DefaultImplementation = Project.WpfRenderingBackend.CreateReportRenderWindow2D;
			FactoryInstance_2D.Implementations["ReportFrontView"] = Project.WpfRenderingBackend.CreateReportRenderWindow2D;
            FactoryInstance_2D.Implementations["SymbolViewerWithoutTexts"] = host => {
                return Project.WpfRenderingBackend.CreateRenderWindow2D(host, false);
            };
			FactoryInstance_2D.Implementations["SymbolViewer"] = FactoryInstance_2D.DefaultImplementation =  host => {
                return Project.WpfRenderingBackend.CreateRenderWindow2D(host, true);
            };

			if (LorsaRa.Modelling.Sharpdx.Helper.IsDirect3D9Supported()) {
				Project.D3D9RenderingBackend.Init();
                FactoryInstance_2D.DefaultImplementation = Project.D3D9RenderingBackend.CreateRenderWindow2D;
                FactoryInstance_3D.DefaultImplementation = Project.D3D9RenderingBackend.CreateRenderWindow3D;				
				// Records which Direct3D path is in use. Direct3D 9 is checked first, so it is
				// chosen whenever it is available.
				AppInitialization<CalreLorInitialization>.Instance.UsingDirect3D11 = false;
			} else if (LorsaRa.Modelling.Sharpdx.Helper.IsDirect3D11Supported()) {
				AppInitialization<CalreLorInitialization>.Instance.UsingDirect3D11 = true;
			} // if-ifelse
		} // InitRenderWindowFactory

		/// <summary>
		/// Runs when the report page unloads. It turns id regeneration back on for the current
		/// project, removes itself, and clears the page's content so the page no longer holds the
		/// ViewHost.
		/// </summary>
		private static void OnPrintPreviewPageUnloaded(object sender, EventArgs e)
		{
			(AppInitialization<CalreLorInitialization>.Instance.ProjectsViewModel.GetCurrentProject() as CalreLor.Core.Project.Project).SupressIdRegeneration(false);
			(sender as Page).Unloaded -= OnPrintPreviewPageUnloaded;
			(sender as Page).Content = null;
        } // OnPrintPreviewPageUnloaded

		/// <summary>
		/// Reverses OnReportViewerLoaded. It re-registers the application's close handlers with
		/// true, gives focus back to the current project view model, and removes the Closing hook
		/// so the main window can close normally again.
		/// </summary>
		private static void OnReportViewerUnloaded(object sender, RoutedEventArgs e)
		{
			(sender as ViewHost).Unloaded -= OnReportViewerUnloaded;
			LorsaRa.UI.WPF.Helper.RegisterCloseHandlers(true, Application.Current, AppInitialization<CalreLorInitialization>.Instance.ProjectsViewModel);
			var viewModel = AppInitialization<CalreLorInitialization>.Instance.ProjectsViewModel.CurrentProjectViewModel as CalreLor.Core.Project.ProjectViewModel;
			viewModel?.Focus();
			Application.Current.MainWindow.Closing -= OnWindowClosing;
		} // OnReportViewerUnloaded

        /// <summary>
        /// Runs once, because it unsubscribes itself first. It registers the close handlers with
        /// false and hooks the main window's Closing event for as long as the report is loaded.
        /// </summary>
        private static void OnReportViewerLoaded(object sender, RoutedEventArgs e)
        {
            (sender as ViewHost).Loaded -= OnReportViewerLoaded;
			// Register the this as destination for keyboard shortcuts.
			(sender as ViewHost).Focus();

			LorsaRa.UI.WPF.Helper.RegisterCloseHandlers(false, Application.Current, AppInitialization<CalreLorInitialization>.Instance.ProjectsViewModel);
			Application.Current.MainWindow.Closing += OnWindowClosing;
		} // OnReportViewerLoaded

		/// <summary>
		/// While a report is shown, closing the main window is cancelled and the "Back" command of
		/// the first ViewHost's view model runs instead, which leaves the report page. The Unloaded
		/// handler then removes this hook, so the next close proceeds. If no such view model is
		/// found, the close is still cancelled.
		/// </summary>
		private static void OnWindowClosing(object sender, CancelEventArgs e)
		{
			// closing of report viewer is canceled
			e.Cancel = true;
			// and back command is executed
			var page = sender as Window;
			var viewModel = (sender is Window) ? LorsaRa.UI.WPF.Helper.FindChild<ViewHost>(page)?.ViewModel : null;
			if (viewModel == null)
				return;
			viewModel.ExecuteCommand("Back");
		}  // OnWindowClosing
	}
}
