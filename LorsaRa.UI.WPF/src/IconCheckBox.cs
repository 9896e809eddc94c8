/*
 * CheckBox that exposes a checked icon name, an unchecked icon name and a hover brush as
 * dependency properties for its default style to bind. The overridden default style key makes WPF
 * look up a theme style keyed to IconCheckBox rather than the CheckBox style.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace LorsaRa.UI.WPF {
	public class IconCheckBox : CheckBox
	{
		public static readonly DependencyProperty CheckedIconNameProperty;
		public static readonly DependencyProperty UnCheckedIconNameProperty;
		public static readonly DependencyProperty MouseOverBrushProperty;

		static IconCheckBox()
		{
			CheckedIconNameProperty = DependencyProperty.Register("CheckedIconName", typeof(string), typeof(IconCheckBox));
			UnCheckedIconNameProperty = DependencyProperty.Register("UnCheckedIconName", typeof(string), typeof(IconCheckBox));
			// The default is one opaque SolidColorBrush instance, shared by every IconCheckBox
			// that doesn't set its own brush.
			MouseOverBrushProperty = DependencyProperty.Register("MouseOverBrush", typeof(Brush), typeof(IconCheckBox), new PropertyMetadata(new SolidColorBrush(new Color() { R = 0xBE, G = 0xE6, B = 0xFD, A = 0xFF })));

			DefaultStyleKeyProperty.OverrideMetadata(typeof(IconCheckBox), new FrameworkPropertyMetadata(typeof(IconCheckBox)));
		}

		public Brush MouseOverBrush
		{
			get { return (Brush)GetValue(MouseOverBrushProperty); }
			set { SetValue(MouseOverBrushProperty, value); }
		}

		public string CheckedIconName
		{
			get { return (string)GetValue(CheckedIconNameProperty); }
			set { SetValue(CheckedIconNameProperty, value); }
		}

		public string UnCheckedIconName
		{
			get { return (string)GetValue(UnCheckedIconNameProperty); }
			set { SetValue(UnCheckedIconNameProperty, value); }
		}
	}
}
