using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

namespace LorsaRa.UI.WPF
{
	/// <summary>Shows controls in popups.</summary>
	public static class PopupHelper
	{
		/// <summary>
		/// Puts the child (may be null) in a new popup. With framed it sits in a bordered frame of
		/// the background (the window brush when null); with closeOnEscape the Escape key closes it.
		/// </summary>
		public static Popup ToPopup(this UIElement child, UIElement placementTarget = null, bool staysOpen = false, Brush background = null,
			bool allowsTransparency = false, bool closeOnEscape = true, bool framed = true)
		{
			Popup popup = new Popup
			{
				PlacementTarget = placementTarget,
				StaysOpen = staysOpen,
				AllowsTransparency = allowsTransparency,
			};
			popup.Child = framed && child != null
				? new Border
				{
					Child = child,
					Background = background ?? SystemColors.WindowBrush,
					BorderBrush = SystemColors.ActiveBorderBrush,
					BorderThickness = new Thickness(1),
				}
				: child;
			if (closeOnEscape)
			{
				popup.PreviewKeyDown += (s, e) =>
				{
					if (e.Key == Key.Escape)
					{
						popup.IsOpen = false;
						e.Handled = true;
					}
				};
			}
			return popup;
		}

		/// <summary>Opens the popup and moves the keyboard focus into it once it is shown.</summary>
		public static void OpenAndFocus(this Popup popup)
		{
			popup.IsOpen = true;
			popup.Dispatcher.BeginInvoke(DispatcherPriority.Input, new System.Action(() =>
			{
				UIElement child = popup.Child;
				if (child != null && !child.IsKeyboardFocusWithin)
				{
					if (!child.Focus())
						child.MoveFocus(new TraversalRequest(FocusNavigationDirection.First));
				}
			}));
		}
	}
}
