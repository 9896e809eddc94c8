/*
 * Compares a bound enum value with the enum value in the parameter, with both widened to long.
 * Flags enums use a bit-subset test and other enums use plain equality. In the reverse direction,
 * true yields the parameter as the enum value and false leaves the source unchanged.
 */
using System;
using System.ComponentModel;
using System.Windows.Data;
using System.Globalization;

namespace LorsaRa.Common.WPF.Converters
{
	/// <summary>
	/// 将枚举型值或位标记枚举型值转换成布尔值的转换器。
	/// <para>
	/// 将枚举型值或位标记枚举型值转换成布尔值的转换器。也可以转换为反向布尔值。
	/// </para>
	/// </summary>
	public class EnumToBoolConverter : IValueConverter
	{
		/// <summary>
		/// 类型转换。
		/// </summary>
		/// <param name="value">等待转换的对象。</param>
		/// <param name="targetType">转换后对像的类型。</param>
		/// <param name="parameter">检测的枚举型值或位标记枚举型值。</param>
		/// <param name="culture">在转换中使用的区域信息。</param>
		/// <returns>转换后的对象。</returns>
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			long longValue = System.Convert.ToInt64(value);
			if (!(parameter is Enum))
			{
				// A non-enum parameter, such as the text "Bar" written in XAML, is parsed with the
				// type converter for the bound value, so it becomes the matching member of that
				// enum.
				parameter = TypeDescriptor.GetConverter(value).ConvertFrom(parameter);
			}
			long longParameter = System.Convert.ToInt64(parameter);
			if (value.GetType().GetCustomAttributes(typeof(FlagsAttribute), false).Length > 0)
			{
				// All bits of the parameter must be set. For example, value 6 (0b110) with
				// parameter 2 gives 6 & 2 = 2, so the result is true, and a parameter of 0 always
				// gives true.
				return ((longValue & longParameter) == longParameter);
			}
			else
			{
				return (longValue == longParameter);
			}
		}

		/// <summary>
		/// 后向类型转换。
		/// </summary>
		/// <param name="value">转换目标对象。</param>
		/// <param name="targetType">原始目标对象的类型。</param>
		/// <param name="parameter">设置的枚举型值或位标记枚举型值。</param>
		/// <param name="culture">在转换中使用的区域信息。</param>
		/// <returns>反转换后的对象。</returns>
		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			if ((bool)value)
			{
				if (!(parameter is Enum))
				{
					// No enum value is at hand here, so the type converter comes from targetType
					// instead.
					parameter = TypeDescriptor.GetConverter(targetType).ConvertFrom(parameter);
				}
				return parameter;
			}
			else
			{
				// Binding.DoNothing on false leaves the source as it is, so unchecking one option
				// does not overwrite a value that another option set.
				return Binding.DoNothing;
			}
		}

		/// <summary>
		/// 类的唯一实例。
		/// </summary>
		public static readonly EnumToBoolConverter Instance = new EnumToBoolConverter();
	}
}
