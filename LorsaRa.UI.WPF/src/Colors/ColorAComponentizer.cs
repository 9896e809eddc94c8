/*
 * Exposes a color's alpha as one editable component: the opaque part of the color is kept in
 * ColorWithoutA, and the multi-value converter combines it with the alpha component's value and
 * splits an edited color back into both. Changing ColorWithoutA makes the base recompute the color
 * and rebuilds the alpha slider's gradient, which is drawn from that opaque color.
 */
using LorsaRa.Common;
using LorsaRa.Common.Colors;
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;

namespace LorsaRa.UI.WPF.Colors
{
	public class ColorAComponentizer : ColorComponentizer
	{
		public ColorAComponentizer()
			: base()
		{
			Header = "A";
			HasDependentComponents = true;
			ColorComponentCollection components = new ColorComponentCollection(1);
			components.Add(new ColorComponent(AColor.AComponent, null));
			ColorComponents = components;
			// The converter holds this instance because both directions read or write
			// ColorWithoutA.
			ColorComponentsConverter = new ColorAComponentsConverter(this);
		}

		public static DependencyProperty ColorWithoutAProperty =
			DependencyProperty.Register(
				"ColorWithoutA", typeof(System.Windows.Media.Color), typeof(ColorAComponentizer),
				new FrameworkPropertyMetadata(System.Windows.Media.Colors.White, OnColorWithoutAChanged));
		public Color ColorWithoutA
		{
			get
			{
				return (Color)GetValue(ColorWithoutAProperty);
			}
			set
			{
				SetValue(ColorWithoutAProperty, value);
			}
		}

		private static void OnColorWithoutAChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			ColorAComponentizer ca = d as ColorAComponentizer;
			ca.UpdateColor(null);
			ca.ColorComponents[0].UpdateGradientStops();
		}
	}

	public class ColorAComponentsConverter : IMultiValueConverter
	{
		internal ColorAComponentsConverter(ColorAComponentizer parent)
		{
			_parent = parent;
		}

		ColorAComponentizer _parent;
		public ColorAComponentizer Parent
		{
			get
			{
				return _parent;
			}
		}

		object[] _components = new object[1];
		public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
		{
			Color c = Parent.ColorWithoutA;
			// The component value scales the stored color's own ScA. When that ScA is 1, as the
			// White default and ConvertBack leave it, the result's alpha equals the value: 0.5
			// gives a half-transparent color.
			c.ScA *= System.Convert.ToSingle(values[0]);
			return c;
		}

		public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
		{
			Color c = (Color)value;
			// The same array is returned on every call, so its single slot holds only the latest
			// alpha.
			_components[0] = c.ScA;
			c.ScA = 1;
			Parent.ColorWithoutA = c;
			return _components;
		}
	}
}
