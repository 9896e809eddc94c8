/*
 * Maps the four HSL component values to an opaque Color and back, keeping one ColorHSL between
 * calls.
 */
using LorsaRa.Common.Colors;
using System;
using System.Globalization;
using System.Windows.Data;

namespace LorsaRa.UI.WPF.Colors
{
	public class ColorHSLComponentsConverter : IMultiValueConverter
	{
		object[] _components = new object[4];

		ColorHSL _colorHSL;

		public object Convert (object[] values, Type targetType, object parameter, CultureInfo culture)
		{
			// The parameter must be a ColorComponent. The edited component picks the hue input:
			// HDeg reads values[1], any other component reads values[0], and the other hue slot is
			// ignored.
			if ((parameter as ColorComponent).Component == ColorHSL.HDegComponent)
			{
				_colorHSL.HDeg = System.Convert.ToDouble (values[1]);
			}
			else
			{
				_colorHSL.H = System.Convert.ToDouble (values[0]);
			}
			_colorHSL.S = System.Convert.ToDouble (values[2]);
			_colorHSL.L = System.Convert.ToDouble (values[3]);
			return ColorConverter.Convert (_colorHSL.ColorScRGB);
		}

		public object[] ConvertBack (object value, Type[] targetTypes, object parameter, CultureInfo culture)
		{
			_colorHSL.ColorScRGB = ColorConverter.ConvertToScRGB ((System.Windows.Media.Color)value);
			_components[0] = _colorHSL.H;
			_components[1] = _colorHSL.HDeg;
			_components[2] = _colorHSL.S;
			_components[3] = _colorHSL.L;
			// The same array is returned on every call, so the next ConvertBack replaces its
			// contents.
			return _components;
		}

	}
}
