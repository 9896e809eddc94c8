/*
 * Holds shared converters built from delegates, and an extension method that creates a priority
 * binding for an object's name. The converters cover a debug pass-through, boolean negation,
 * equality and inequality across several bound values, splitting and joining CSV text, and
 * flattening several bound values. Single-value converters use DelegateConverter and the
 * multi-value ones use DelegateMultiConverter.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Data;
using System.Globalization;
using LorsaRa.Common;
using LorsaRa.Common.Collections;
using LorsaRa.Common.Colors;
using LorsaRa.Common.WPF;
using LorsaRa.Common.WPF.Converters;

namespace LorsaRa.Common.WPF.Converters
{
	/// <summary>
	/// 转换器帮助类。
	/// </summary>
	public static class Helper
	{
		/// <summary>
		/// 创建对象名称的优先级绑定。依次绑定Name.Current、Name和对象本身。
		/// </summary>
		/// <param name="item">绑定源对象。</param>
		/// <returns>优先级绑定。</returns>
		public static PriorityBinding ToNameBinding(this object item)
		{
			// The priority binding takes the first of Name.Current, Name and the item itself that
			// yields a value. With a null item, the bindings have no Source, so they resolve
			// against the DataContext. In that case only the two name bindings are added, with a
			// fallback of null.
			PriorityBinding result = new PriorityBinding();
			Binding currentNameBinding = new Binding("Name.Current");
			if (item != null)
			{
				currentNameBinding.Source = item;
			}
			result.Bindings.Add(currentNameBinding);
			Binding nameBinding = new Binding("Name");
			if (item != null)
			{
				nameBinding.Source = item;
			}
			result.Bindings.Add(nameBinding);
			if (item == null)
			{
				result.FallbackValue = null;
			}
			else
			{
				// A binding with only a Source and no path yields the item itself, so the item is
				// shown when it has neither name property.
				result.Bindings.Add(new Binding() { Source = item });
			}
			return result;
		}

		/// <summary>
		/// 调试转换器代理。
		/// </summary>
		/// <param name="forward">是否为正向转换。</param>
		/// <param name="value">转换的值。</param>
		/// <param name="targetType">目标类型。</param>
		/// <param name="parameter">转换参数。</param>
		/// <param name="culture">区域。</param>
		private static void WriteDebugConverter(bool forward, object value, Type targetType, 
			object parameter, CultureInfo culture)
		{
		}

		/// <summary>
		/// 调试转换器。在调试转换以后，返回源（对于本地化字符串返回的是本地化资源的名称）。
		/// </summary>
		public readonly static DelegateConverter DebugConverter = 
			new DelegateConverter((v, t, p, c) => {
				// Both directions return the value unchanged after the WriteDebugConverter call.
				WriteDebugConverter(true, v, t, p, c);
				return v;
			}, (v, t, p, c) => 
			{
				WriteDebugConverter(false, v, t, p, c);
				return v;
			});

		/// <summary>
		/// 取相反的布尔值转换器。
		/// </summary>
		public readonly static DelegateConverter NegatingConverter = 
			new DelegateConverter((v) => !(bool)v,
			(v) => !(bool)v);

		/// <summary>
		/// 多个对象的值都相等。
		/// </summary>
		/// <param name="values">多个对象的值。</param>
		/// <returns>所有值是否都相等。</returns>
		private static bool ValuesEqual(params object[] values)
		{
			// At least two values are required. Comparison uses object.Equals, so two nulls count
			// as equal, while a boxed int 1 and a boxed long 1 do not.
			ValidationHelper.ValidateNonNullArgument(values, nameof(values));
			ValidationHelper.ValidateArgument(values.Length, 2, ComparisonOperators.GreaterThanOrEqual, "values.Length");
			object first = values[0];
			// Each value from the last down to the second is compared with the first, and the loop
			// stops at the first mismatch.
			for (int i = values.Length - 1; i > 0; i--)
			{
				if (!object.Equals(first, values[i]))
				{
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// 多值对象判别值是否相同的转换器。
		/// </summary>
		public readonly static DelegateMultiConverter ObjectsEqualConverter = 
			new DelegateMultiConverter((values) => ValuesEqual(values));

		/// <summary>
		/// 多值对象判别值是否不同的转换器。
		/// </summary>
		public readonly static DelegateMultiConverter ObjectsNotEqualConverter =
			new DelegateMultiConverter((values) => !ValuesEqual(values));

		/// <summary>
		/// 获取CSV分割参数数组。
		/// </summary>
		/// <param name="parameter">参数。</param>
		/// <returns>分割参数数组。</returns>
		private static string[] CSVSeparators(object parameter)
		{
			// The default separator is a comma. A string parameter gives one separator, and an
			// array or sequence gives several. Joining back uses only the first separator. For
			// example, "a,,b" splits into "a", "", "b" with None, and into "a", "b" with
			// RemoveEmptyEntries.
			string[] separators = new string[] { "," };
			if (parameter is string)
			{
				separators = new string[] { parameter as string };
			}
			else if (parameter is string[])
			{
				separators = parameter as string[];
			}
			else if (parameter is IEnumerable<string>)
			{
				separators = (parameter as IEnumerable<string>).ToArray();
			}
			return separators;
		}

		/// <summary>
		/// CSV字符串到字符串序列。
		/// </summary>
		public readonly static DelegateConverter CSVToStringsConverter = 
			new DelegateConverter((v, p) => (v as string).Split(CSVSeparators(p), StringSplitOptions.None),
			(v, p) => string.Join(CSVSeparators(p)[0], v as IEnumerable<string>));

		/// <summary>
		/// CSV字符串到不为空字符串序列。
		/// </summary>
		public readonly static DelegateConverter CSVToNonEmptyStringsConverter = 
			new DelegateConverter((v, p) => (v as string).Split(CSVSeparators(p),
			StringSplitOptions.RemoveEmptyEntries),
			(v, p) => string.Join(CSVSeparators(p)[0], v as IEnumerable<string>));

		/// <summary>
		/// 一对多转换器。
		/// </summary>
		public readonly static DelegateMultiConverter SelectManyConverter =
			new DelegateMultiConverter((v, p) => {
				// With no parameter, compress stays false. Otherwise the parameter is converted to
				// bool by TypeHelper and passed on to SelectMany.
				bool compress = false;
				if (p != null)
				{
					compress = TypeHelper.ConvertTo<bool>(p);
				}
				return LorsaRa.Common.Collections.Helper.SelectMany(v, compress);
			});
	}
}
