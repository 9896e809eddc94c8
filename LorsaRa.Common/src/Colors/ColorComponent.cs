/*
 * Generic base for a color channel. It holds a name, a description, hard and recommended bounds
 * and a suggested decimal count, and exposes them both typed and through the object-based
 * IColorComponent members. Subclasses supply the range check and the clamping. The explicit
 * interface members unbox to T, call the typed versions and, where a ref is involved, box the
 * result back. FixAndValidateValue clamps first and validates second, so a value is rejected only
 * if it lies beyond a bound whose flag is off.
 */
using System;

namespace LorsaRa.Common.Colors
{
	public abstract class ColorComponent<T> : IColorComponent
	{
		private string _name;
		private string _description;
		private T _minValue;
		private T _maxValue;
		private T _recommendedMinValue;
		private T _recommendedMaxValue;
		private byte _recommendedDecimals;

		public abstract void ValidateValue(T value);

		protected abstract void FixValue(ref T value, bool fixUnderflow, bool fixOverflow);

		/// <summary>
		/// Only name and description are checked here; subclasses check how the bounds relate to
		/// each other.
		/// </summary>
		public ColorComponent(string name, string description, T minValue, T maxValue, T recommendedMinValue, T recommendedMaxValue, byte recommendedDecimals)
		{
			ValidationHelper.ValidateNonNullOrEmptyArgument(name, "name");
			ValidationHelper.ValidateNonNullOrEmptyArgument(description, "description");
			_name = name;
			_description = description;
			_minValue = minValue;
			_maxValue = maxValue;
			_recommendedMinValue = recommendedMinValue;
			_recommendedMaxValue = recommendedMaxValue;
			_recommendedDecimals = recommendedDecimals;
		}

		public ColorComponent(string name, string description, T minValue, T maxValue, byte recommendedDecimals)
			: this(name, description, minValue, maxValue, minValue, maxValue, recommendedDecimals)
		{ }


		#region IColorComponent Members

		public string Name
		{
			get { return _name; }
		}

		public string Description
		{
			get { return _description; }
		}

		public Type ValueType
		{
			get { return typeof(T); }
		}

		public T MinValue
		{
			get { return _minValue; }
		}
		public T MaxValue
		{
			get { return _maxValue; }
		}
		public T RecommendedMinValue
		{
			get { return _recommendedMinValue; }
		}
		public T RecommendedMaxValue
		{
			get { return _recommendedMaxValue; }
		}
		object IColorComponent.MinValue
		{
			get { return MinValue; }
		}
		object IColorComponent.MaxValue
		{
			get { return MaxValue; }
		}
		object IColorComponent.RecommendedMinValue
		{
			get { return RecommendedMinValue; }
		}
		object IColorComponent.RecommendedMaxValue
		{
			get { return RecommendedMaxValue; }
		}
		public byte RecommendedDecimals
		{
			get { return _recommendedDecimals; }
		}

		/// <summary>
		/// The runtime type is checked before the cast, so a wrongly typed value raises an
		/// ArgumentException that carries this channel's name rather than an invalid cast.
		/// </summary>
		void IColorComponent.ValidateValue(object value)
		{
			if (!(value is T))
			{
				throw new ArgumentException(String.Format("Value must be {0}.", typeof(T).FullName), Name);
			}

			ValidateValue((T)value);
		}

		public void FixValue(ref T value, ColorConversionOutOfRangeModes mode)
		{
			// Each flag is tested separately, so a mode carrying both bits clamps both ends.
			FixValue(ref value, (mode & ColorConversionOutOfRangeModes.FixUnderflow) > 0, (mode & ColorConversionOutOfRangeModes.FixOverflow) > 0);
		}

		void IColorComponent.FixValue(ref object value, ColorConversionOutOfRangeModes mode)
		{
			// A ref object cannot be passed as ref T, so the value is unboxed into a local,
			// adjusted, and then boxed back into the caller's variable.
			T typedValue = (T)value;

			FixValue(ref typedValue, mode);

			value = typedValue;
		}

		public void FixAndValidateValue(ref T value, ColorConversionOutOfRangeModes mode)
		{
			FixValue(ref value, (mode & ColorConversionOutOfRangeModes.FixUnderflow) > 0, (mode & ColorConversionOutOfRangeModes.FixOverflow) > 0);

			ValidateValue(value);
		}

		void IColorComponent.FixAndValidateValue(ref object value, ColorConversionOutOfRangeModes mode)
		{
			T typedValue = (T)value;

			FixAndValidateValue(ref typedValue, mode);

			value = typedValue;
		}

		#endregion
	}
}
