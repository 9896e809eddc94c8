/*
 * Takes the first two bound values as visuals and returns the point that
 * LorsaRa.Common.WPF.Helper.RelativePositionToAncestor computes for them. A string parameter then
 * selects the X coordinate, the Y coordinate or the whole Point. In every other case the result is
 * null. A single shared instance is exposed for use in bindings.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using System.Globalization;
using LorsaRa.Common;
using LorsaRa.Common.WPF;

namespace LorsaRa.Common.WPF.Converters
{
	/// <summary>
	/// 相对位置转换器。
	/// </summary>
	public class DescendantRelativePositionToAncestorConverter
		: IMultiValueConverter
	{
		#region IMultiValueConverter 成员

		/// <summary>
		/// 类型转换。
		/// </summary>
		/// <param name="values">等待转换的对象。</param>
		/// <param name="targetType">转换后对像的类型。</param>
		/// <param name="parameter">辅助转换的变量。</param>
		/// <param name="culture">在转换中使用的区域信息。</param>
		/// <returns>转换后的对象。</returns>
		public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
		{
			// With fewer than two bound values the result is null, so values[1] is never read out
			// of range.
			if (values.Count() < 2)
			{
				return null;
			}
			Visual element1 = values[0] as Visual;
			Visual element2 = values[1] as Visual;
			// A value that is null or is not a Visual makes the as-cast yield null, and the
			// converter returns null.
			if (element1.IsNull() || element2.IsNull())
			{
				return null;
			}
			Point? result = LorsaRa.Common.WPF.Helper.RelativePositionToAncestor(element1, element2);
			// Only a string parameter produces output: with no parameter, or a non-string one,
			// null is returned even when a point was found.
			if (result.HasValue
				&& parameter is string)
			{
				string p = parameter as string;
				// The match is case-insensitive and X is tested first, so "xy" returns X, while
				// "pos" or "" returns the whole Point.
				if (p.ToUpper().Contains("X"))
				{
					return result.Value.X;
				}
				else if (p.ToUpper().Contains("Y"))
				{
					return result.Value.Y;
				}
				else
				{
					return result.Value;
				}
			}
			return null;
		}

		/// <summary>
		/// 后向类型转换。
		/// </summary>
		/// <param name="value">转换目标对象。</param>
		/// <param name="targetTypes">原始目标对象的类型。</param>
		/// <param name="parameter">辅助转换的变量。</param>
		/// <param name="culture">在转换中使用的区域信息。</param>
		/// <returns>反转换后的对象。</returns>
		public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
		{
			throw new NotImplementedException();
		}

		#endregion

		/// <summary>
		/// 类的唯一实例。
		/// </summary>
		public static DescendantRelativePositionToAncestorConverter Instance
			= new DescendantRelativePositionToAncestorConverter();
	}
}
