using System;
using System.Windows.Data;
using System.Globalization;
using LorsaRa.Common;
using LorsaRa.Common.WPF;

namespace LorsaRa.Common.WPF.Converters
{
	/// <summary>
	/// 代理多值值转换器
	/// <para>
	/// 使用代理方法执行转换的多值值转换器。
	/// </para>
	/// </summary>
	public class DelegateMultiConverter : IMultiValueConverter
	{
		/// <summary>
		/// 转换方法。参数表达式：
		/// <para>
		/// (object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture).
		/// </para>
		/// </summary>
		private Func<object[], Type, object, CultureInfo, object> _convertMethod;
		/// <summary>
		/// 反转换方法。参数表达式：
		/// <para>
		/// (object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)。
		/// </para>
		/// </summary>
		private Func<object, Type[], object, CultureInfo, object[]> _convertBackMethod;

		/// <summary>
		/// 创建代理值转换器。
		/// </summary>
		/// <param name="convertMethod">转换方法。</param>
		/// <param name="convertBackMethod">反转换方法。</param>
		public DelegateMultiConverter(Func<object[], Type, object, CultureInfo, object> convertMethod,
			Func<object, Type[], object, CultureInfo, object[]> convertBackMethod = null)
		{
			// The overloads below pass null on when their own delegate is null, so this check
			// covers all three constructors; the back method may stay null.
			ValidationHelper.ValidateNonNullArgument(convertMethod, nameof(convertMethod));
			// Both delegates are fixed here and never replaced, as the properties below only read
			// them.
			_convertMethod = convertMethod;
			_convertBackMethod = convertBackMethod;
		}

		/// <summary>
		/// 创建代理值转换器。
		/// </summary>
		/// <param name="convertMethod">转换方法。</param>
		/// <param name="convertBackMethod">反转换方法。</param>
		public DelegateMultiConverter(Func<object[], object, object> convertMethod,
			Func<object, object, object[]> convertBackMethod = null)
			: this(convertMethod == null ? null : new Func<object[], Type, object, CultureInfo, object>((v, t, p, c) => convertMethod(v, p)),
				convertBackMethod == null ? null : new Func<object, Type[], object, CultureInfo, object[]>((v, t, p, c) => convertBackMethod(v, p)))
		{
		}

		/// <summary>
		/// 创建代理值转换器。
		/// </summary>
		/// <param name="convertMethod">转换方法。</param>
		/// <param name="convertBackMethod">反转换方法。</param>
		public DelegateMultiConverter(Func<object[], object> convertMethod,
			Func<object, object[]> convertBackMethod = null)
			: this(convertMethod == null ? null : new Func<object[], Type, object, CultureInfo, object>((v, t, p, c) => convertMethod(v)),
				convertBackMethod == null ? null : new Func<object, Type[], object, CultureInfo, object[]>((v, t, p, c) => convertBackMethod(v)))
		{
		}

		/// <summary>
		/// 获取转换方法。
		/// <para>
		/// 参数表达式(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)。
		/// </para>
		/// </summary>
		public Func<object[], Type, object, CultureInfo, object> ConvertMethod
		{
			get
			{
				return _convertMethod;
			}
		}

		/// <summary>
		/// 获取反转换方法。
		/// <para>
		/// 参数表达式(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)。
		/// </para>
		/// </summary>
		public Func<object, Type[], object, CultureInfo, object[]> ConvertBackMethod
		{
			get
			{
				return _convertBackMethod;
			}
		}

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
			// The delegate gets the binding's arguments unchanged, so any null or length check on
			// values is up to the delegate.
			return ConvertMethod(values, targetType, parameter, culture);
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
			// Without a back method the converter still works one way, but a two-way binding fails
			// when the target pushes a value back.
			if (ConvertBackMethod == null)
			{
				throw new NotImplementedException();
			}
			return ConvertBackMethod(value, targetTypes, parameter, culture);
		}

		#endregion
	}
}
