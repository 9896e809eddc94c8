/*
 * Converts an IColor into a frozen SolidColorBrush whose colour is fully opaque and whose alpha is
 * carried as brush Opacity. In the reverse direction, a SolidColorBrush becomes an AColor, with A
 * taken from Opacity. When the input is of another type, a string parameter supplies a colour by
 * name; without one, the result is null.
 */
using System;
using System.Windows.Data;
using System.Windows.Media;
using System.Globalization;
using LorsaRa.Common;
using LorsaRa.Common.Colors;

namespace LorsaRa.Common.WPF.Converters
{
	/// <summary>
	/// 颜色到实心颜色画刷的转换器。
	/// </summary>
    public class IColorToSolidColorBrushConverter : IValueConverter
    {
		#region IValueConverter 成员

		/// <summary>
		/// 类型转换。
		/// </summary>
		/// <param name="value">等待转换的对象。</param>
		/// <param name="targetType">转换后对像的类型。</param>
		/// <param name="parameter">辅助转换的变量。</param>
		/// <param name="culture">在转换中使用的区域信息。</param>
		/// <returns>转换后的对象。</returns>
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The BrushConverter is used only for the fallback that parses the parameter.
            BrushConverter c = new BrushConverter();
            string p = parameter is string ? parameter as string : null;
            if (!(value is IColor))
            {
                if (p == null)
                {
                    return null;
                }
                else
                {
                    // The parameter is parsed as brush text, for example "Red" or "#FF0000". The
                    // as-cast gives null when the parsed brush is not a SolidColorBrush.
                    return c.ConvertFromString(p) as SolidColorBrush;
                }
            }
            double opacity;
            ColorSRGB conv;
            // Opacity is expected in 0 to 1.
            Colors.ColorHelper.ToASRGB(value as IColor, out opacity, out conv);
            // Opacity is applied as brush opacity only; the colour itself stays fully opaque.
            SolidColorBrush result = new SolidColorBrush()
            {
                Color = new System.Windows.Media.Color()
                {
                    R = conv.R,
                    G = conv.G,
                    B = conv.B,
                    A = 255
                },
                Opacity = opacity
            };
            // Freezing makes the brush unmodifiable, which lets it be shared and used from other
            // threads.
            result.Freeze();
            return result;
		}

		/// <summary>
		/// 后向类型转换。
		/// </summary>
		/// <param name="value">转换目标对象。</param>
		/// <param name="targetType">原始目标对象的类型。</param>
		/// <param name="parameter">辅助转换的变量。</param>
		/// <param name="culture">在转换中使用的区域信息。</param>
		/// <returns>反转换后的对象。</returns>
		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string p = parameter is string ? parameter as string : null;
            if (!(value is System.Windows.Media.SolidColorBrush))
            {
                if (p == null)
				{
					return null;
				}
				else
				{
					// The reverse fallback looks up the colour name in Colors.Colors.
					return Colors.Colors.FromName(p);
				}
			}                
			// Alpha is read from brush Opacity, and Color.A is ignored. This mirrors Convert, so
			// an opacity of 0.5 comes back as A = 0.5.
			SolidColorBrush brush = value as SolidColorBrush;
			return new AColor()
			{
				A = brush.Opacity,
				Color = new ColorSRGB()
				{
					R = brush.Color.R,
					G = brush.Color.G,
					B = brush.Color.B
				}
			};
        }

		#endregion

		/// <summary>
		/// 类的唯一实例。
		/// </summary>
        public static IColorToSolidColorBrushConverter Instance = new IColorToSolidColorBrushConverter();
    }
}
