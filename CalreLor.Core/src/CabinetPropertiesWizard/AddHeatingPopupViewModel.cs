/*
 * Decides whether to show a popup that warns about a too-low minimum ambient temperature and
 * offers to add heating, keeps that popup placed beside the minimum ambient temperature field of
 * an observed window, and closes it again. Callers hold the popup in their own variable and pass
 * it by reference to CheckMinAmbientTemperature and CloseAddHeatingPopupViewModel, which create,
 * navigate to, close and null it. The ObservedWindow dependency property links the observed
 * window's LocationChanged event to OnWindowLocationChanged, which recomputes the position through
 * GetMinAmbientTemperaturePropertyOffset.
 */
using LorsaRa.Common;
using LorsaRa.Common.Collections;
using LorsaRa.Common.Conditions;
using LorsaRa.Common.MVVM;
using LorsaRa.Common.PropertyDefinitions;
using LorsaRa.Products;
using LorsaRa.UI.WPF;
using LorsaRa.UI.WPF.MVVM;
using LorsaRa.UI.WPF.PropertyDefinitions;
using System;
using System.Linq;
using System.Windows;

namespace CalreLor.Core.CabinetPropertiesWizard
{
	public class AddHeatingPopupViewModel : ViewModelBase<object>
	{
		/// <summary>
		/// Changing this property moves the LocationChanged subscription from the old window to the
		/// new one, and setting it to null removes the subscription.
		/// </summary>
		public static readonly DependencyProperty ObservedWindowProperty = DependencyProperty.Register("ObservedWindow", typeof(Window), typeof(AddHeatingPopupViewModel), new PropertyMetadata(null, OnObservedWindowChanged));

		private string _windowName;
		private Project.Project _project;
		private Project.SwitchgearItem _switchgearItem;

		/// <summary>
		/// project and switchgearItem must not be null; windowName and message are stored as given,
		/// even when null.
		/// </summary>
		public AddHeatingPopupViewModel(Project.Project project, Project.SwitchgearItem switchgearItem, string windowName, string message)
		{
			ValidationHelper.ValidateNonNullArgument(project, nameof(project));
			ValidationHelper.ValidateNonNullArgument(switchgearItem, nameof(switchgearItem));
			_windowName = windowName;
			_project = project;
			_switchgearItem = switchgearItem;
			Message = message;
		}

		public string WindowName => _windowName;
		public Window ObservedWindow
		{
			get => (Window)GetValue(ObservedWindowProperty);
			set => SetValue(ObservedWindowProperty, value);
		}

		public string Message { get; private set; }

		/// <summary>
		/// Setting ObservedWindow to null here also unhooks the LocationChanged handler, so the
		/// observed window stops calling into this instance.
		/// </summary>
		public override void Clear()
		{
			base.Clear();
			ObservedWindow = null;
			_project = null;
			_switchgearItem = null;
		}

		/// <summary>
		/// A contents limit above the configured minimum gives the "lower than allowed" message;
		/// otherwise a minimum below 288.15 gives the recommendation. For example, 283.15 with no
		/// limit gives the recommendation, while 288.15 (the default template's value) gives
		/// neither and closes the popup. If a message applies but heating is already present, or a
		/// popup is already held, nothing changes; an open popup keeps its old message.
		/// </summary>
		public static void CheckMinAmbientTemperature(Project.Project project, Project.SwitchgearItem switchgearItem, ref AddHeatingPopupViewModel addHeatingPopupViewModel, string windowName)
		{
			double minTemp = switchgearItem.CalculationsData.MinAmbientTemperature;
			double minAllowedAmbientTemperature;
			string messageText = null;
			// The limit is compared only when GetMinAllowedTemperature returns true; otherwise the
			// plain 288.15 check decides.
			if (TemperatureCalculations.CalculationData.GetMinAllowedTemperature(switchgearItem.Cabinet.AllContent(1d).Select(i => i.Item), out minAllowedAmbientTemperature)
				&& minAllowedAmbientTemperature > minTemp)
			{
				messageText =  ResourceValue<string>.GetValue("MinAmbientTemperatureIsLowerThanAllowed");
			}
			else if (minTemp < 288.15)
			{
				messageText =  ResourceValue<string>.GetValue("AddHeatingRecommendation");
			}
			if(messageText != null)
			{
				// Heating found among the items suppresses a new popup but does not close one that
				// is already open.
				if (!switchgearItem.Items.Any(i => Helper.IsHeating(i.Item)))
				{
					if(addHeatingPopupViewModel == null)
					{
						// The new instance goes into the caller's variable, so later calls see it
						// and do not open a second popup.
						addHeatingPopupViewModel = new AddHeatingPopupViewModel(project, switchgearItem, windowName, messageText);
						NavigationService.Current.NavigateTo(addHeatingPopupViewModel, false);
					}
				}
			}
			else
			{
				CloseAddHeatingPopupViewModel(ref addHeatingPopupViewModel);
			}
		}

		/// <summary>
		/// Applies the same test as the first branch of CheckMinAmbientTemperature to the given
		/// components, with no side effects. It gives false when no limit is available or when the
		/// limit equals the minimum.
		/// </summary>
		public static bool IsMinAllowedAmbientTemperatureLimitExceeded(Project.SwitchgearItem switchgearItem, System.Collections.Generic.IEnumerable<Product> components)
		{
			var minTemp = switchgearItem.CalculationsData.MinAmbientTemperature;
			var result = TemperatureCalculations.CalculationData.GetMinAllowedTemperature(components, out double minAllowedAmbientTemperature);
			if (!result)
				return false;
			if(minAllowedAmbientTemperature > minTemp)
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// The Close command runs while the instance still holds its state, then Clear releases it,
		/// then the caller's variable is nulled so the next check can create a fresh popup; a null
		/// reference does nothing.
		/// </summary>
		public static void CloseAddHeatingPopupViewModel(ref AddHeatingPopupViewModel addHeatingPopupViewModel)
		{
			if (addHeatingPopupViewModel == null) return;
			addHeatingPopupViewModel.ExecuteCommand("Close", null);
			addHeatingPopupViewModel.Clear();
			addHeatingPopupViewModel = null;
		}

		/// <summary>
		/// Targets the point 15 units right of the property control's right edge and 5 above its
		/// top. The screen result is divided by DpiRatio, so (1200, 400) at ratio 1.5 becomes (800,
		/// 266.67). A missing window, control or property gives (0, 0).
		/// </summary>
		public static Point GetMinAmbientTemperaturePropertyOffset(Window window)
		{
			var control = window?.FindChild<PropertiesControl>();
			PropertyControl pc = null;
			if (control != null)
			{
				var property = control.ValueProperties?.FirstOrDefault(p => p.Name.EndsWith(TemperatureCalculations.CalculationData.MinAmbientTemperatureProperty.Name));
				pc = control.FindPropertyControl(property);
			}
			if(pc == null)
			{
				return new Point();
			}
			// PointToScreen throws when the control is not connected to a presentation source; the
			// error is logged and (0, 0) is returned.
			try
			{
				Point p = pc.PointToScreen(new Point(pc.ActualWidth + 15, -5));
				return new Point(p.X / AppInitialization.Instance.DpiRatio, p.Y / AppInitialization.Instance.DpiRatio);
			}
			catch (Exception ex)
			{
				ApplicationLog.Instance.AddException(ex);
				return new Point();
			}
		}

		protected override void InitCommands()
		{
			Commands.Add(new Action(OnClose), null, "Close", ResourceValue<string>.GetValue("Close"), null);
			Commands.Add(new Action(OnAddHeating), null, "AddHeating", ResourceValue<string>.GetValue("AddHeating"), null);
		}

		private void OnAddHeating()
		{
			// The search is limited to heating products for this cabinet, and the popup closes
			// only when that navigation returns true.
			var data = new ComponentSearchWizard.Data(ResourceValue<string>.GetValue("AddHeating"), _project, _switchgearItem.Cabinet, new PredicateCondition<Product>(p => Helper.IsHeating(p)), true);
			if (NavigationService.Current.NavigateTo(data, true) == true)
			{
				ExecuteCommand("Close");
			}
		}

		private void OnClose()
		{
			NavigateBack();
		}

		/// <summary>
		/// Moves the popup's own hosting window when the observed window moves, but only when the
		/// sender's Tag holds a Window.
		/// </summary>
		private void OnWindowLocationChanged(object sender, EventArgs e)
		{
			var w = ViewHost?.FindParent<Window>();
			if (w == null) return;
			var source = sender as Window;
			if (!(source?.Tag is Window)) return;
			var offset = GetMinAmbientTemperaturePropertyOffset(source);
			w.Left = offset.X;
			w.Top = offset.Y;
		}

		private static void OnObservedWindowChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			AddHeatingPopupViewModel apvm = d as AddHeatingPopupViewModel;
			if (e.OldValue is Window oldWindow)
			{
				oldWindow.LocationChanged -= apvm.OnWindowLocationChanged;
			}
			if (e.NewValue is Window newWindow)
			{
				newWindow.LocationChanged += apvm.OnWindowLocationChanged;
			}
		}
	}
}
