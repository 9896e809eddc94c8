/*
 * A control whose colour is ColorPad's Color property and whose panes come from an editable list
 * of selector factories.
 */
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace LorsaRa.UI.WPF.Colors
{
	/// <summary>Picks a colour in the panes its selector factories create; its resources are keyed on this type.</summary>
	public class ColorPicker : Control
	{
		/// <summary>
		/// Reuses ColorPad's property, but here it defaults to white and binds two-way by default,
		/// so a binding gets the picked colour back.
		/// </summary>
		public static readonly DependencyProperty ColorProperty = ColorPad.ColorProperty.AddOwner(typeof(ColorPicker),
			new FrameworkPropertyMetadata(System.Windows.Media.Colors.White, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

		static ColorPicker()
		{
			DefaultStyleKeyProperty.OverrideMetadata(typeof(ColorPicker), new FrameworkPropertyMetadata(typeof(ColorPicker)));
		}

		public Color Color { get => (Color)GetValue(ColorProperty); set => SetValue(ColorProperty, value); }

		/// <summary>
		/// Each picker gets its own list, which starts with the two factories below.
		/// </summary>
		public ObservableCollection<IColorPickerSelectorFactory> SelectorFactories { get; } = new ObservableCollection<IColorPickerSelectorFactory>
		{
			new ColorListSelectorFactory(),
			new RALColorListSelectorFactory(),
		};
	}
}
