using LorsaRa.Common;
using LorsaRa.Common.WPF;
using LorsaRa.Common.WPF.Converters;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;

namespace LorsaRa.UI.WPF
{
	/// <summary>  
	/// A dropdown button combines a button with a context menu  
	/// that can be opened by a direct separate click of a small arrow.  
	/// Then user has a choice between the simple standard action of the button,  
	/// or secondary action that appear in the drop down.  
	/// </summary>  
	public class DropDownButton : ToggleButton
	{
		#region ShowDropDownArrow

		/// <summary>  
		/// ShowDropDownArrow Dependency Property  
		/// </summary>  
		public static DependencyProperty ShowDropDownArrowProperty;

		/// <summary>  
		/// Gets or sets the ShowDropDownArrow property.    
		/// </summary>  
		public bool ShowDropDownArrow
		{
			get { return (bool)GetValue(ShowDropDownArrowProperty); }
			set { SetValue(ShowDropDownArrowProperty, value); }
		}

		#endregion //ShowDropDownArrow

		#region DropDownArrowTemplate

		/// <summary>  
		/// DropDownArrowTemplate Dependency Property  
		/// </summary>  
		public static DependencyProperty DropDownArrowTemplateProperty;

		/// <summary>  
		/// Gets or sets the DropDownArrowTemplate property.    
		/// </summary>  
		public ControlTemplate DropDownArrowTemplate
		{
			get { return (ControlTemplate)GetValue(DropDownArrowTemplateProperty); }
			set { SetValue(DropDownArrowTemplateProperty, value); }
		}

		#endregion //DropDownArrowTemplate

		#region DropDownArrowPosition

		/// <summary>  
		/// DropDownArrowPosition Dependency Property  
		/// </summary>  
		public static DependencyProperty DropDownArrowPositionProperty;

		/// <summary>  
		/// Gets or sets the DropDownArrowPosition property.    
		/// </summary>  
		public Dock DropDownArrowPosition
		{
			get { return (Dock)GetValue(DropDownArrowPositionProperty); }
			set { SetValue(DropDownArrowPositionProperty, value); }
		}

		#endregion //DropDownArrowPosition

		#region PopupContent

		/// <summary>  
		/// PopupContent Dependency Property  
		/// </summary>  
		public static DependencyProperty PopupContentProperty;

		/// <summary>  
		/// Gets or sets the PopupContent property.    
		/// </summary>  
		public UIElement PopupContent
		{
			get { return (UIElement)GetValue(PopupContentProperty); }
			set { SetValue(PopupContentProperty, value); }
		}

		#endregion //PopupContent

		#region PopupPlacement

		/// <summary>  
		/// PopupPlacement Dependency Property  
		/// </summary>  
		public static readonly DependencyProperty PopupPlacementProperty;

		/// <summary>  
		/// Gets or sets the PopupPlacement property.    
		/// </summary>  
		public PlacementMode PopupPlacement
		{
			get { return (PlacementMode)GetValue(PopupPlacementProperty); }
			set { SetValue(PopupPlacementProperty, value); }
		}

		#endregion //PopupPlacement

		#region Popup

		/// <summary>
		/// Gets the 'Popup' property.
		/// </summary>
		public static DependencyProperty PopupProperty;

		/// <summary>
		/// Identifies the 'PopupPropertyKey' dependency property key.
		/// </summary>
		static DependencyPropertyKey PopupPropertyKey;

		/// <summary>
		/// Gets the Popup property.
		/// </summary>
		public Popup Popup
		{
			get { return (Popup)GetValue(PopupProperty); }
		}

		#endregion

		#region Constructors  

		/// <summary>  
		/// Initializes the <see cref="DropDownButton" /> class.  
		/// </summary>  
		static DropDownButton()
		{
			// All properties are registered here, before any instance exists. Only PopupPlacement
			// has a change callback, because the popup is not bound to it.
			ShowDropDownArrowProperty =
					DependencyProperty.Register(nameof(ShowDropDownArrow), typeof(bool), typeof(DropDownButton),
						new FrameworkPropertyMetadata(true,
								FrameworkPropertyMetadataOptions.AffectsRender));
			DropDownArrowTemplateProperty =
					DependencyProperty.Register(nameof(DropDownArrowTemplate), typeof(ControlTemplate), typeof(DropDownButton),
						new FrameworkPropertyMetadata((ControlTemplate)null,
								FrameworkPropertyMetadataOptions.AffectsRender));
			DropDownArrowPositionProperty =
					DependencyProperty.Register(nameof(DropDownArrowPosition), typeof(Dock), typeof(DropDownButton),
						new FrameworkPropertyMetadata(Dock.Right,
								FrameworkPropertyMetadataOptions.AffectsRender));
			PopupContentProperty =
					DependencyProperty.Register(nameof(PopupContent), typeof(UIElement), typeof(DropDownButton),
						new FrameworkPropertyMetadata((UIElement)null,
								FrameworkPropertyMetadataOptions.AffectsRender));
			PopupPlacementProperty =
					DependencyProperty.Register(nameof(PopupPlacement), typeof(PlacementMode), typeof(DropDownButton),
					new PropertyMetadata(PlacementMode.Bottom, OnPopupPlacementChanged));
			DefaultStyleKeyProperty.OverrideMetadata(typeof(DropDownButton), new FrameworkPropertyMetadata(typeof(DropDownButton)));
			// The key stays private, so only this class can set Popup; callers see it through the
			// read-only PopupProperty.
			PopupPropertyKey = DependencyProperty.RegisterReadOnly(nameof(Popup), typeof(Popup), typeof(DropDownButton), null);
			PopupProperty = PopupPropertyKey.DependencyProperty;
		}

		/// <summary>  
		/// Initializes a new instance of the <see cref="DropDownButton" /> class.  
		/// </summary>  
		public DropDownButton()
		{
			Click += OnDropDownButtonClick;

			// One popup is created per button and kept for the control's lifetime through the
			// read-only key.
			Popup popup = PopupHelper.ToPopup(null, null, false, null, false, true, true);
			popup.Name = nameof(Popup);
			popup.PlacementTarget = this;
			// This must match the PopupPlacement default. OnPopupPlacementChanged only fires on a
			// change, so a default value never reaches the popup.
			popup.Placement = PlacementMode.Bottom;
			popup.PopupAnimation = PopupAnimation.Slide;
			// With StaysOpen false, a click outside closes the popup and raises Closed.
			// OnPopupClosed then unchecks the toggle, which keeps IsChecked and IsOpen in step.
			popup.StaysOpen = false;
			popup.Closed += OnPopupClosed;
			SetValue(PopupPropertyKey, popup);

			// The template's ContentPresenter only exists once the control is loaded, so the arrow
			// and the popup child are set up there.
			Loaded += OnLoaded;
		}

		#endregion //Constructors

		#region ---------- private -----------

		#region OnLoaded  

		private void OnLoaded(object sender, RoutedEventArgs e)
		{
			AddDropDownArrow();

			// The child is assigned before the two-way binding is set. The binding then reads the
			// same element back, and the PopupContent value is not replaced by an empty child.
			Popup.Child = this.PopupContent;
			Binding binding = new Binding(nameof(Popup.Child));
			binding.Source = Popup;
			binding.Mode = BindingMode.TwoWay;
			this.SetBinding(DropDownButton.PopupContentProperty, binding);
		}

		#endregion //OnLoaded  

		#region AddDropDownArrow  

		/// <summary>
		/// Wraps the template's ContentPresenter in a DockPanel next to an element built from
		/// DropDownArrowTemplate. Nothing changes when there is no template, when no presenter is
		/// found, or when the presenter's parent is not a Decorator.
		/// </summary>
		private void AddDropDownArrow()
		{
			if (this.DropDownArrowTemplate == null)
				return;

			var cp = Helper.FindChild(this, child => child is ContentPresenter, false) as ContentPresenter;
			if (cp == null)
				return;

			var dec = cp.Parent as Decorator;
			if (dec == null)
				return;

			var button = this.DropDownArrowTemplate.LoadContent() as FrameworkElement;
			if (button == null)
				return;

			button.Name = "DropDownArrow";

			Binding binding = new Binding(nameof(this.ShowDropDownArrow));
			binding.Source = this;
			binding.Mode = BindingMode.OneWay;
			binding.Converter = BoolToVisibilityConverter.Instance;
			BindingOperations.SetBinding(button, UIElement.VisibilityProperty, binding);

			binding = new Binding(nameof(this.DropDownArrowPosition));
			binding.Source = this;
			binding.Mode = BindingMode.OneWay;
			BindingOperations.SetBinding(button, DockPanel.DockProperty, binding);

			DockPanel panel = new DockPanel();
			panel.Name = "DockPanel";
			// Replacing the decorator's child first detaches the presenter, so it can be added to
			// the panel below.
			dec.Child = panel;

			// The arrow is added before the presenter. The DockPanel's last child then fills the
			// remaining space, and the arrow sits on the side given by DropDownArrowPosition.
			panel.Children.Add(button);
			panel.Children.Add(cp);
		}

		#endregion //AddDropDownArrow  

		#region OnDropDownButtonClick  

		private void OnDropDownButtonClick(object sender, RoutedEventArgs e)
		{
			// ToggleButton flips IsChecked before raising Click, so this reads the new state.
			if ((bool)IsChecked)
				PopupHelper.OpenAndFocus(Popup);
			else
				Popup.IsOpen = false;
		}

		#endregion  //OnDropDownButtonClick  

		#region OnPopupClosed

		/// <summary>  
		/// Handles the Closed event of the popup.   
		/// </summary>  
		/// <remarks>  
		/// Makes sure the IsChecked property is set to false when the user clicks   
		/// outside of the popup content area.   
		/// </remarks>  
		private void OnPopupClosed(
				object sender,
				EventArgs e)
		{
			IsChecked = false;
		}

		#endregion //OnPopupClosed  

		#region OnPopupPlacementChanged

		/// <summary>
		/// Forwards the new placement to the popup, which has no binding to this property.
		/// </summary>
		private static void OnPopupPlacementChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			(d as DropDownButton).Popup.Placement = (PlacementMode)e.NewValue;
		}

		#endregion //OnPopupPlacementChanged

		#endregion //private
	}
}
