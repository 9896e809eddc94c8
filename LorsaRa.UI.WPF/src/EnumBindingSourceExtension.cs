/*
 * Checks EnumType when it is set, so ProvideValue only has to unwrap a nullable type and read its
 * values.
 */
using System;
using System.Windows.Markup;

namespace LorsaRa.UI.WPF
{
	/// <summary>
	/// Markup extension providing the values of an enum type as a binding source.
	/// For a nullable enum type an empty first entry is added.
	/// </summary>
	public class EnumBindingSourceExtension
		: MarkupExtension
	{
		#region public
		#region Constructors

		public EnumBindingSourceExtension()
		{
		}

		public EnumBindingSourceExtension(Type enumType)
		{
			EnumType = enumType;
		}

		#endregion //Constructors
		#region Properties

		public Type EnumType
		{
			get { return _enumType; }
			set
			{
				if (value == _enumType)
					return;

				if (value != null)
				{
					// A nullable enum passes because the check looks at its underlying type; null
					// is accepted here and rejected later by ProvideValue.
					Type underlyingType = Nullable.GetUnderlyingType(value) ?? value;
					if (!underlyingType.IsEnum)
						throw new ArgumentException("Type must be for an Enum.");
				}

				_enumType = value;
			}
		}

		#endregion //Properties
		#region Methods

		public override object ProvideValue(IServiceProvider serviceProvider)
		{
			if (_enumType == null)
				throw new InvalidOperationException("The EnumType must be specified.");

			Type valueType = Nullable.GetUnderlyingType(_enumType) ?? _enumType;
			Array values = Enum.GetValues(valueType);

			// A non-nullable enum unwraps to itself, so its plain values array is returned.
			if (valueType == _enumType)
				return values;

			// For a nullable enum with members A and B the result is [null, A, B]: slot 0 keeps
			// its default null and CopyTo starts at index 1.
			Array valuesWithEmpty = new object[values.Length + 1];
			values.CopyTo(valuesWithEmpty, 1);
			return valuesWithEmpty;
		}

		#endregion //Methods
		#endregion //public
		#region ---------- private -----------
		#region Fields

		private Type _enumType;

		#endregion //Fields
		#endregion //private
	}
}
