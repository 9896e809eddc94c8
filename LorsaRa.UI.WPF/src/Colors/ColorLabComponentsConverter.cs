/*
 * Maps the five Lab component values to an opaque Color and back. The ColorLab field keeps state
 * between calls, and ConvertBack fills every slot from one conversion.
 */
using LorsaRa.Common.Colors;
using System;
using System.Globalization;
using System.Windows.Data;

namespace LorsaRa.UI.WPF.Colors
{
	public class ColorLabComponentsConverter : IMultiValueConverter
	{
		object[] _components = new object[5];

		ColorLab _colorLab;

		public object Convert (object[] values, Type targetType, object parameter, CultureInfo culture)
		{
			// The parameter must be a ColorComponent. L is always read. Editing a or b reads
			// values[1] and values[2], while any other edit, L included, reads the Cab/HabDeg pair
			// from values[3] and values[4]. For example, changing L with Cab at 30 and HabDeg at
			// 120 rebuilds the color from L, 30 and 120.
			IColorComponent comp = (parameter as ColorComponent).Component;
			_colorLab.CIE_L = System.Convert.ToDouble (values[0]);
			if (comp == ColorLab.CIE_aComponent || comp == ColorLab.CIE_bComponent)
			{
				_colorLab.CIE_a = System.Convert.ToDouble (values[1]);
				_colorLab.CIE_b = System.Convert.ToDouble (values[2]);
			}
			else
			{
				_colorLab.CIE_Cab = System.Convert.ToDouble (values[3]);
				_colorLab.CIE_HabDeg = System.Convert.ToDouble (values[4]);
			}
			return ColorConverter.Convert (_colorLab.ColorScRGB);
		}

		public object[] ConvertBack (object value, Type[] targetTypes, object parameter, CultureInfo culture)
		{
			_colorLab.ColorScRGB = ColorConverter.ConvertToScRGB ((System.Windows.Media.Color)value);
			_components[0] = _colorLab.CIE_L;
			_components[1] = _colorLab.CIE_a;
			_components[2] = _colorLab.CIE_b;
			_components[3] = _colorLab.CIE_Cab;
			_components[4] = _colorLab.CIE_HabDeg;
			// The same array is returned on every call, and the next call overwrites it.
			return _components;
		}

	}
}
