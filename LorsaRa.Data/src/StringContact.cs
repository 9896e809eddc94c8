/*
 * Abstract base for contacts that hold a single string Value, which is exposed as the only
 * property, serialized under "Value" and read back by the nested Activator. The static
 * ValueProperty is shared by every subclass, and each subclass attaches its own name to that
 * descriptor's metadata.
 */
using LorsaRa.Common;
using LorsaRa.Common.PropertyDefinitions;
using LorsaRa.Common.XML;
using System.Collections.Generic;
using static LorsaRa.Common.Metadata;

namespace LorsaRa.Data
{
	public abstract class StringContact : Contact
	{
		#region access...
		public static readonly IProperty ValueProperty;

		static StringContact()
		{
			// Created once for all subclasses; the metadata flags set below are stored on this one
			// shared descriptor.
			IProperty property = ValueProperty =
				Common.PropertyDefinitions.Helper.PropertyOf<StringContact>(nameof(Value), true, false, default(MetadataCollection));

			IsReadOnlyValueAccess[property.Metadata] = false;
			IsReadOnlyValue[property.Metadata] = true;
			IsReadOnly[property.Metadata] = false;
		}

		public StringContact()
		{
		}

		public StringContact(string value)
		{
			_value = value;
		}

		public string Value
		{
			get { return _value; }
			// The second argument tells SetValue whether the value actually changed.
			set { SetValue(nameof(Value), value != _value, value, ref _value); }
		}

		public override IEnumerable<IProperty> AvailableProperties
		{
			// Yields only ValueProperty, without the base class properties.
			get { yield return ValueProperty; }
		}
		#endregion

		#region object overrides...
		public override string ToString()
		{
			if (_value != null)
				return _value.ToString();

			return string.Empty;
		}
		#endregion

		#region serialization...
		public override void Serialize(ISerializationData data)
		{
			base.Serialize(data);
			data.AddReferenceType(_value, nameof(Value));
		}
		#endregion

		#region attributes...
		private string _value;
		#endregion

		#region activator...
		public abstract class Activator : Contact.Activator
		{
			public override void FillProperties(IDeserializationData data, object item)
			{
				base.FillProperties(data, item);
				(item as StringContact)._value = data.GetPropertyValue(nameof(Value)) as string;
			}
		}
		#endregion
	}
}
