/*
 * Looks up display text for enum values in a table keyed by the enum value as a long, where each
 * entry is an IValue<string>. The table is filled in one of four ways: the constructor, a Create
 * factory, the EnumType setter, or lazily on the first Convert from the bound value's own enum
 * type. Resource keys have the form "TypeName_MemberName". Values that are null, empty, not
 * convertible to long or not in the table pass through unchanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Data;
using System.Globalization;
using LorsaRa.Common.Collections;

namespace LorsaRa.Common.WPF.Converters
{
	/// <summary>
	/// 枚举型值到文本的转换器。
	/// </summary>
	public class EnumToTextConverter : IValueConverter
	{
		/// <summary>
		/// Enum type behind the table. It is assigned by the EnumType setter or by the Create(Type,
		/// string[]) overload.
		/// </summary>
		private Type _enumType;
		/// <summary>
		/// 以枚举型值为键的文本数据集。
		/// </summary>
		private Dictionary<long, IValue<string>> _enumToText;

		/// <summary>
		/// 创建枚举型值到文本的转换器。
		/// </summary>
		/// <param name="enumToText">以枚举型值为键的文本数据集。</param>
		public EnumToTextConverter(Dictionary<long, IValue<string>> enumToText)
		{
			// The given dictionary becomes the lookup table. A null dictionary leaves the table to
			// be built lazily in Convert.
			_enumToText = enumToText;
		}

		/// <summary>
		/// 创建枚举型值到文本的转换器。
		/// </summary>
		public EnumToTextConverter()
		{
		}

		/// <summary>
		/// 获取及设置枚举类型。
		/// </summary>
		public Type EnumType
		{
			get
			{
				return _enumType;
			}
			set
			{
				_enumType = value;
				// Setting a type rebuilds the whole table with resource entries for every member
				// and discards any earlier table. Setting null keeps the old table.
				InitTextValues(value);
			}
		}

		/// <summary>
		/// 创建枚举型值到文本的转换器。
		/// </summary>
		/// <typeparam name="T">枚举类型。</typeparam>
		/// <param name="enumNames">枚举值本地化的资源名称。</param>
		/// <returns>枚举型值到文本的转换器。</returns>
		public static EnumToTextConverter Create<T>(params string[] enumNames)
		{
			Type type = typeof(T);
			Array enumValues = Enum.GetValues(type);
			Dictionary<long, IValue<string>> data = new Dictionary<long, IValue<string>>();
			int count = 0;
			// Names are taken in the order Enum.GetValues returns the members, which sorts them by
			// value. There must be at least as many names as members, or the indexer throws. When
			// members share a value, the later name wins.
			foreach (Enum item in enumValues)
			{
				data[System.Convert.ToInt64(item)] = new InvariantValue<string>(enumNames[count++]);
			}
			return new EnumToTextConverter(data);
		}

		/// <summary>
		/// 创建枚举型值到文本的转换器。
		/// </summary>
		/// <typeparam name="T">枚举类型。</typeparam>
		/// <param name="createValue">从Helper键获取ResourceValue对象的工厂。</param>
		/// <param name="skippedValues">要忽略的枚举型值。</param>
		/// <returns>枚举型值到文本的转换器。</returns>
		public static EnumToTextConverter Create<T>(Func<string, ResourceValue<string>> createValue,
			params string[] skippedValues)
		{
			// Forwards to the Type overload with typeof(T).
			return Create(typeof(T), createValue, skippedValues);
		}

		/// <summary>
		/// 创建枚举型值到文本的转换器。
		/// </summary>
		/// <param name="type">指定的类型。</param>
		/// <param name="createValue">创建资源值代理。值为Helper键。</param>
		/// <param name="skippedValues">不进行转换的枚举值的数组。</param>
		/// <returns>枚举型值到文本的转换器。</returns>
		public static EnumToTextConverter Create(Type type, Func<string, ResourceValue<string>> createValue,
			params string[] skippedValues)
		{
			Array enumValues = Enum.GetValues(type);
			Dictionary<long, IValue<string>> data = new Dictionary<long, IValue<string>>();
			foreach (Enum item in enumValues)
			{
				// Skipped entries are matched against the full key, not the bare member name. To
				// skip Color.Red, pass "Color_Red".
				string helper = ValueToText(type, item);
				if (skippedValues.Contains(helper))
				{
					continue;
				}
				// The caller's factory turns each key into the text value stored for that member.
				data[System.Convert.ToInt64(item)] = createValue(helper);
			}
			return new EnumToTextConverter(data);
		}

		/// <summary>
		/// 创建枚举型值到文本的转换器。
		/// </summary>
		/// <param name="type">指定的类型。</param>
		/// <param name="skippedValues">不进行转换的枚举值的数组。</param>
		/// <returns>枚举型值到文本的转换器。</returns>
		public static EnumToTextConverter Create(Type type, params string[] skippedValues)
		{
			Array enumValues = Enum.GetValues(type);
			Dictionary<long, IValue<string>> data = new Dictionary<long, IValue<string>>();
			foreach (Enum item in enumValues)
			{
				// Builds the same key format as ValueToText.
				string helper = string.Format("{0}_{1}", type.Name, item.ToString());
				if (skippedValues.Contains(helper))
				{
					continue;
				}
				data[System.Convert.ToInt64(item)] = new ResourceValue<string>(helper);
			}
			// Only this overload records the enum type, and it assigns the field directly. That
			// way the EnumType setter does not run, and skipped members do not come back.
			return new EnumToTextConverter(data) { _enumType = type };
		}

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
			// Null and empty strings are returned as they are.
			if (value == null || (value is string && (string)value == string.Empty))
			{
				return value;
			}
			long longValue = 0;
			try
			{
				// A value that cannot become a long, such as the text "abc", is returned
				// unchanged. A numeric string such as "2" converts and is looked up.
				longValue = System.Convert.ToInt64(value);
			}
			catch
			{
				return value;
			}
			//lazy initialize this dictionary for runtime only
			if (_enumToText == null && value is Enum)
			{
				// The table is built only when none exists and the value is an enum. It uses the
				// first enum type seen and is kept for all later calls.
				_enumToText = new Dictionary<long, IValue<string>>();
				Type type = value.GetType();
				foreach (Enum item in Enum.GetValues(type))
				{
					_enumToText[System.Convert.ToInt64(item)] = new ResourceValue<string>(ValueToText(type, item));
				}
			}
			IValue<string> getValue;
			// A value with no entry, for example one skipped by a Create overload, is returned
			// unchanged.
			if (_enumToText != null && _enumToText.TryGetValue(longValue, out getValue))
			{
				return getValue.Value;
			}
			return value;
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
			throw new NotImplementedException();
		}

		#endregion

		/// <summary>
		/// Key names come from _enumType, which the EnumType setter assigns before calling this
		/// method.
		/// </summary>
		private void InitTextValues(Type value)
		{
			if (value == null)
			{
				return;
			}
			Array enumValues = Enum.GetValues(value);
			Dictionary<long, IValue<string>> data = new Dictionary<long, IValue<string>>();
			foreach (Enum item in enumValues)
			{
				string helper = ValueToText(_enumType, item);
				data[System.Convert.ToInt64(item)] = new ResourceValue<string>(helper);
			}
			_enumToText = data;
		}

		/// <summary>
		/// For enum Mode with member Fast, the key is "Mode_Fast".
		/// </summary>
		private static string ValueToText(Type type, Enum value)
		{
			return string.Format("{0}_{1}", type.Name, value.ToString());
		}
	}
}
