/*
 * Shows a bounded value as text for an editor, leaving the text blank when the value sits at or
 * beyond the selected edge. In the reverse direction, blank text turns back into that edge value.
 * The boolean parameter selects the edge: true for the minimum, false for the maximum.
 */
using System;
using System.Windows.Data;
using System.Globalization;
using LorsaRa.Common;
using LorsaRa.Common.Collections;

namespace LorsaRa.Common.WPF.Converters
{
	/// <summary>
	/// 间距值转换器。
	/// </summary>
	/// <typeparam name="T">类型。</typeparam>
    public class IntervalValueConverter<T>
		: IValueConverter
		where T : IConvertible, IComparable<T>
    {
        /// <summary>
        /// The bounds are set once by the constructor and never change.
        /// </summary>
        private T _minValue;
        private T _maxValue;
        /// <summary>
		/// 创建间距值转换器。
		/// </summary>
		/// <param name="minValue">最小值。</param>
		/// <param name="maxValue">最大值。</param>
        public IntervalValueConverter(T minValue, T maxValue)
        {
            _minValue = minValue;
            _maxValue = maxValue;
        }

        #region IValueConverter 成员

		/// <summary>
		/// 类型转换。
		/// </summary>
		/// <param name="value">等待转换的对象。</param>
		/// <param name="targetType">转换后对像的类型。</param>
		/// <param name="parameter">辅助转换的变量。true：最小值，false：最大值。</param>
		/// <param name="culture">在转换中使用的区域信息。</param>
		/// <returns>转换后的对象。</returns>
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The parameter must be a boxed bool, or this cast throws.
            bool isMinEdge = (bool)parameter;
            T isEdgeValue = isMinEdge ? _minValue : _maxValue;
            // The value must be a boxed T of exactly this type for the cast to succeed.
            T result = (T)value;
            bool isEqualWithEdgeValue = result.Equals(isEdgeValue);
            // With bounds 0 and 100: a parameter of true turns 0 and -5 into "" and 7 into "7",
            // and a parameter of false turns 100 and 120 into "".
            if (isEqualWithEdgeValue
            || (isMinEdge ? result.CompareTo(isEdgeValue) < 0 : result.CompareTo(isEdgeValue) > 0))
            {
                return string.Empty;
            }
            return result.ToString();
        }

		/// <summary>
		/// 后向类型转换。
		/// </summary>
		/// <param name="value">转换目标对象。</param>
		/// <param name="targetType">原始目标对象的类型。</param>
		/// <param name="parameter">辅助转换的变量。true：最小值，false：最大值。</param>
		/// <param name="culture">在转换中使用的区域信息。</param>
		/// <returns>反转换后的对象。</returns>
		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            bool isMinEdge = (bool)parameter;
            T isEdgeValue = isMinEdge ? _minValue : _maxValue;
            // Null or empty text becomes the edge value, so clearing the field restores the limit.
            // Any other text is converted to T by TypeHelper.
            if ((value as string).IsNullOrEmpty())
            {
                return isEdgeValue;
            }
			return TypeHelper.ConvertTo((value as string), typeof(T));
		}

		#endregion
    }
}
