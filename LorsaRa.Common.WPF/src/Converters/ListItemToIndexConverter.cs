using System;
using System.Collections;
using System.Windows.Data;
using System.Globalization;
using LorsaRa.Common;
using LorsaRa.Common.Collections;

namespace LorsaRa.Common.WPF.Converters
{
	/// <summary>
	/// 从列表项到索引的转换器。
	/// <para>
	/// 从列表项到索引的转换器。
	/// </para>
	/// <para>
	/// 注意！反转换采用的是参数，转换采用的是值。
	/// </para>
	/// </summary>
	public class ListItemToIndexConverter : IValueConverter
	{
		/// <summary>
		/// 类型转换。
		/// </summary>
		/// <param name="value">等待转换的对象。</param>
		/// <param name="targetType">转换后对像的类型。</param>
		/// <param name="parameter">辅助转换的变量，必须是IList类型。</param>
		/// <param name="culture">在转换中使用的区域信息。</param>
		/// <returns>转换后的对象。</returns>
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			// The list travels in the parameter, not the value, so the binding needs a list there;
			// IndexOf returns -1 when the item is absent.
			if (!(parameter is IList))
			{
				throw new ArgumentException("Must be IList.", nameof(parameter));
			}
			return (parameter as IList).IndexOf(value);
		}

		/// <summary>
		/// 后向类型转换。
		/// </summary>
		/// <param name="value">转换目标对象，必须为整数。</param>
		/// <param name="targetType">原始目标对象的类型。</param>
		/// <param name="parameter">辅助转换的变量。</param>
		/// <param name="culture">在转换中使用的区域信息。</param>
		/// <returns>反转换后的对象。</returns>
		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			if (!(parameter is IList))
			{
				throw new ArgumentException("Must be IList.", nameof(parameter));
			}
			// The value must be a boxed int, so a long or a string throws at this cast.
			int index = (int)value;
			IList list = parameter as IList;
			// An index out of range, such as -1 from an empty selection, leaves the source
			// unchanged.
			if (index < 0
				|| index >= list.Count)
			{
				return Binding.DoNothing;
			}
			return list[index];
		}
		/// <summary>
		/// 类的唯一实例。
		/// </summary>
		public readonly static ListItemToIndexConverter Instance = new ListItemToIndexConverter();
	}
}
