/*
 * Person is a Subject with four optional name parts (prefix, given name, surname and suffix), each
 * exposed as an editable property, serialized and restored. Each part has a static IProperty
 * descriptor that carries a resource-keyed value, and AvailableProperties appends the four
 * descriptors to the base list. The setters return early on an equal value and otherwise go
 * through SetValue. Serialize writes each part under its property name, and the nested Activator
 * reads the same names back directly into the fields.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using LorsaRa.Common;
using LorsaRa.Common.Collections;
using LorsaRa.Common.PropertyDefinitions;
using LorsaRa.Common.XML;

namespace LorsaRa.Data
{
	[DebuggerDisplay("{GivenName} {Surname}")]
	public class Person : Subject, IContact
	{
		public static readonly IProperty NamePrefixProperty =
			Common.PropertyDefinitions.Helper.PropertyOf<Person>(nameof(NamePrefix),
				false, false, new ResourceValue<string>("PersonEditor_NamePrefix"));
		public static readonly IProperty GivenNameProperty =
			Common.PropertyDefinitions.Helper.PropertyOf<Person>(nameof(GivenName),
				false, false, new ResourceValue<string>("PersonEditor_GivenName"));
		public static readonly IProperty SurnameProperty =
			Common.PropertyDefinitions.Helper.PropertyOf<Person>(nameof(Surname),
				false, false, new ResourceValue<string>("PersonEditor_Surname"));
		public static readonly IProperty NameSufixProperty =
			Common.PropertyDefinitions.Helper.PropertyOf<Person>(nameof(NameSufix),
				false, false, new ResourceValue<string>("PersonEditor_NameSufix"));

		#region item access...
		public override IEnumerable<IProperty> AvailableProperties
		{
			get
			{
				// Base properties come first, followed by the four name parts in a fixed order.
				return


					base.AvailableProperties.Concat(
					NamePrefixProperty,
					GivenNameProperty,
					SurnameProperty,
					NameSufixProperty);
			}
		}

		public string NamePrefix
		{
			get { return _namePrefix; }
			set
			{
				// String == compares by value, so assigning an equal string does nothing, while
				// null and an empty string count as different.
				if (_namePrefix == value) return;
				SetValue(nameof(NamePrefix), value, ref _namePrefix);
			}
		}

		public string GivenName
		{
			get { return _givenName; }
			set
			{
				if (_givenName == value) return;
				SetValue(nameof(GivenName), value, ref _givenName);
			}
		}

		public string Surname
		{
			get { return _surname; }
			set
			{
				if (_surname == value) return;
				SetValue(nameof(Surname), value, ref _surname);
			}
		}

		public string NameSufix
		{
			get { return _nameSufix; }
			set
			{
				if (_nameSufix == value) return;
				SetValue(nameof(NameSufix), value, ref _nameSufix);
			}
		}
		#endregion

		#region serialization...
		public override void Serialize(ISerializationData data)
		{
			base.Serialize(data);

			data.AddReferenceType(_namePrefix, nameof(NamePrefix));
			data.AddReferenceType(_givenName, nameof(GivenName));
			data.AddReferenceType(_surname, nameof(Surname));
			data.AddReferenceType(_nameSufix, nameof(NameSufix));
		}
		#endregion

		#region attributes...
		private string _namePrefix;
		private string _givenName;
		private string _surname;
		private string _nameSufix;
		#endregion

		#region activator...
		public class Activator : Subject.Activator
		{
			public override object CreateObject(IDeserializationData data)
			{
				return new Person();
			}

			public override void FillProperties(IDeserializationData data, object item)
			{
				// Runs first so inherited data such as contacts is filled before the name parts;
				// item has to be a Person, which CreateObject supplies, and a missing or
				// non-string value leaves the field null.
				base.FillProperties(data, item);

				(item as Person)._namePrefix = data.GetPropertyValue(nameof(NamePrefix)) as string;
				(item as Person)._givenName = data.GetPropertyValue(nameof(GivenName)) as string;
				(item as Person)._surname = data.GetPropertyValue(nameof(Surname)) as string;
				(item as Person)._nameSufix = data.GetPropertyValue(nameof(NameSufix)) as string;
			}
		}
		#endregion
	}
}
