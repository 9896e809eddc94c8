/*
 * Maps the five Luv component values to an opaque Color and back. The ColorLuv field keeps state
 * between calls, and ConvertBack fills every slot from one conversion.
 */
using LorsaRa.Common.Colors;
using System;
using System.Globalization;
using System.Windows.Data;

namespace LorsaRa.UI.WPF.Colors
{
	public class ColorLuvComponentsConverter : IMultiValueConverter
	{
		object[] _components = new object[5];

		ColorLuv _colorLuv;

		public object Convert (object[] values, Type targetType, object parameter, CultureInfo culture)
		{
			// The parameter must be a ColorComponent. L is always read. Editing u or v reads
			// values[1] and values[2], while any other edit, L included, reads the Cuv/HuvDeg pair
			// from values[3] and values[4]. For example, changing HuvDeg to 200 with Cuv at 40
			// rebuilds the color from L, 40 and 200.
			IColorComponent comp = (parameter as ColorComponent).Component;
			_colorLuv.CIE_L = System.Convert.ToDouble (values[0]);
			if (comp == ColorLuv.CIE_uComponent || comp == ColorLuv.CIE_vComponent)
			{
				_colorLuv.CIE_u = System.Convert.ToDouble (values[1]);
				_colorLuv.CIE_v = System.Convert.ToDouble (values[2]);
			}
			else
			{
				_colorLuv.CIE_Cuv = System.Convert.ToDouble (values[3]);
				_colorLuv.CIE_HuvDeg = System.Convert.ToDouble (values[4]);
			}
			return ColorConverter.Convert (_colorLuv.ColorScRGB);
		}

		public object[] ConvertBack (object value, Type[] targetTypes, object parameter, CultureInfo culture)
		{
			_colorLuv.ColorScRGB = ColorConverter.ConvertToScRGB ((System.Windows.Media.Color)value);
			_components[0] = _colorLuv.CIE_L;
			_components[1] = _colorLuv.CIE_u;
			_components[2] = _colorLuv.CIE_v;
			_components[3] = _colorLuv.CIE_Cuv;
			_components[4] = _colorLuv.CIE_HuvDeg;
			// The same array is returned on every call, and the next call overwrites it.
			return _components;
		}

	}
}
