/*
 * Converts between WPF Color values and the library's IColor types, both through static helpers
 * and as an IValueConverter for bindings. Every conversion goes through scRGB floats. The
 * converter parameter chooses whether the binding side is a Color or a SolidColorBrush.
 */
using LorsaRa.Common.Colors;
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;

namespace LorsaRa.UI.WPF.Colors
{
	public class ColorConverter : IValueConverter
	{
		public static readonly ColorConverter Instance = new ColorConverter ();

		/// <summary>
		/// Alpha is fixed at 1, so the result is opaque.
		/// </summary>
		public static Color Convert (ColorScRGB color)
		{
			return Color.FromScRgb (1f, color.R, color.G, color.B);
		}
		/// <summary>
		/// Keeps alpha apart: ScA becomes the AColor alpha and the rest becomes a ColorScRGB.
		/// </summary>
		public static AColor Convert (Color color)
		{
			return new AColor (color.ScA, ConvertToScRGB (color));
		}
		public static ColorScRGB ConvertToScRGB (Color color)
		{
			return new ColorScRGB (color.ScR, color.ScG, color.ScB);
		}

		/// <summary>
		/// Null gives Transparent. An AColor is unwrapped, and its alpha replaces the opaque alpha
		/// from the inner conversion. Any other IColor must implement IColorScRGB, or an
		/// ArgumentException is thrown.
		/// </summary>
		public static Color Convert (IColor color)
		{
			if (color == null)
			{
				return System.Windows.Media.Colors.Transparent;
			}
			if (color is AColor aColor)
			{
				if (aColor.Color is IColorScRGB colorScRGB)
				{
					Color c = Convert (colorScRGB.ColorScRGB);
					c.ScA = (float)aColor.A;
					return c;
				}
				else
				{
					throw new ArgumentException ("Color must be IColorScRGB", "color.Color");
				}
			}
			if (color is IColorScRGB wXColorScRGB)
			{
				return Convert (wXColorScRGB.ColorScRGB);
			}
			else
			{
				throw new ArgumentException ("Color must be IColorScRGB", nameof (color));
			}
		}

		#region IValueConverter Members

		public object Convert (object value, Type targetType, object parameter, CultureInfo culture)
		{
			// Convert.ToBoolean gives false for a null parameter, so a Color is returned by
			// default, and true returns a new brush.
			bool asBrush = System.Convert.ToBoolean (parameter);
			IColor colorWrap = (IColor)value;
			Color w3cColor = Convert (colorWrap);
			if (asBrush)
			{
				return new SolidColorBrush (w3cColor);
			}
			return w3cColor;
		}

		public object ConvertBack (object value, Type targetType, object parameter, CultureInfo culture)
		{
			Color w3cColor;
			if (System.Convert.ToBoolean (parameter))
			{
				w3cColor = (value as SolidColorBrush).Color;
			}
			else
			{
				w3cColor = (Color)value;
			}
			return Convert (w3cColor);
		}

		#endregion
	}
}
