using System;

namespace LorsaRa.Common.Qualities
{
	/// <summary>
	/// Reverse converter.
	/// </summary>
	/// <typeparam name="T">The type of the values.</typeparam>
	public class ReverseConverter<T> : DirectConverter<T>
	{
		/// <summary>
		/// The converter.
		/// </summary>
		private readonly IDirectConverter<T> _converter;

		/// <summary>
		/// Creates a reverse converter.
		/// </summary>
		/// <param name="converter">The converter.</param>
		public ReverseConverter(IDirectConverter<T> converter)
			: base(converter.Target, converter.Source, false)
		{
			// The base constructor reads converter.Target and converter.Source before this check
			// runs, so a null converter fails there rather than here.
			ValidationHelper.ValidateNonNullArgument(converter, nameof(converter));
			if (!converter.Bidirectional)
				throw new ArgumentException("Converter must be bidirectional.", "converter.Bidirectional");

			_converter = converter;
		}

		/// <summary>
		/// The converter.
		/// </summary>
		public IDirectConverter<T> Converter { get { return _converter; } }

		/// <summary>
		/// If the converter can convert in both directions.
		/// </summary>
		public override bool Bidirectional { get { return true; } }

		/// <summary>
		/// Converts the value.
		/// </summary>
		/// <param name="value">The value.</param>
		/// <param name="direct">The direction; passed reversed to the wrapped converter.</param>
		/// <returns>converted value.</returns>
		protected override T DoConvert(T value, bool direct)
		{
			// Each direction maps to the opposite direction of the wrapped converter, which is why
			// the wrapped converter must be bidirectional.
			return Converter.Convert(value, !direct);
		}
	}
}
