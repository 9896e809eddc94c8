/*
 * Shows a single color with rounded corners. ColorList and ColorComponentizer add themselves as
 * owners of its Color property, which defaults to White. Unlike those owners, ColorPad does not
 * bind the property two-way by default.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace LorsaRa.UI.WPF.Colors
{
	public class ColorPad : Control
	{
		public static DependencyProperty ColorProperty;
		public Color Color { get => (Color)GetValue (ColorProperty); set => SetValue (ColorProperty, value); }

		public static DependencyProperty CornerRadiusProperty;
		public double CornerRadius { get => (double)GetValue (CornerRadiusProperty); set => SetValue (CornerRadiusProperty, value); }

		static ColorPad ()
		{

			ColorProperty =
				DependencyProperty.Register ("Color", typeof (Color), typeof (ColorPad),
					new FrameworkPropertyMetadata (System.Windows.Media.Colors.White, FrameworkPropertyMetadataOptions.AffectsRender));

			// A plain double that defaults to 3.0, and any change triggers a re-render.
			CornerRadiusProperty =
				DependencyProperty.Register ("CornerRadius", typeof (double), typeof (ColorPad),
					new FrameworkPropertyMetadata (3.0, FrameworkPropertyMetadataOptions.AffectsRender));

			// Makes the control look up a default style keyed by its own type instead of the
			// Control one.
			DefaultStyleKeyProperty.OverrideMetadata (typeof (ColorPad),
				new FrameworkPropertyMetadata (typeof (ColorPad)));
		}

	}
}
