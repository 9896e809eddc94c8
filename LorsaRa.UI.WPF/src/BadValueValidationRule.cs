/*
 * Validation rule that fails when the entered value, optionally converted back through Converter,
 * equals BadValue. A ConvertBack exception makes the input invalid, with the exception as the
 * error content. BadValue starts as DependencyProperty.UnsetValue, so without setting it only an
 * unset result fails.
 */
using System.Globalization;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Data;
using System.Windows.Controls;

namespace LorsaRa.UI.WPF
{
	public class BadValueValidationRule : ValidationRule
	{
		#region Fields
		IValueConverter  _converter;
		object  _converterParameter;
		System.Type  _converterTargetType;
		object _badValue = DependencyProperty.UnsetValue;
		#endregion Fields

		#region Ctor
		public BadValueValidationRule() { }
		public BadValueValidationRule(IValueConverter converter, object converterParameter, System.Type converterTargetType)
		{
			Converter = converter;
			ConverterParameter = converterParameter;
			ConverterTargetType = converterTargetType;
		}
		#endregion Ctor

		#region Properties
		public IValueConverter Converter
		{
			get { return _converter; }
			set { _converter = value; }
		}

		public object ConverterParameter
		{
			get { return _converterParameter; }
			set { _converterParameter = value; }
		}

		public System.Type ConverterTargetType
		{
			get { return _converterTargetType; }
			set { _converterTargetType = value; }
		}

		public object BadValue
		{
			get { return _badValue; }
			set { _badValue = value; }
		}
		#endregion Properties

		public override ValidationResult Validate(object value, CultureInfo cultureInfo)
		{
			if(Converter != null)
			{
				try
				{
					// Passes the caller-supplied target type and parameter unchanged, and the
					// converted value replaces the input for the comparison below.
					value = Converter.ConvertBack(value, ConverterTargetType, ConverterParameter, cultureInfo);
				}
				catch(System.Exception ex)
				{
					return new ValidationResult(false, ex);
				}
			}

			// Equality goes through object.Equals, so types must match: with BadValue set to a
			// boxed int -1, an int -1 fails but a long -1 passes. Two nulls count as equal.
			return new ValidationResult(!EqualityComparer<object>.Default.Equals(value, BadValue), null);
		}
	}
}
