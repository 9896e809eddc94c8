namespace LorsaRa.Common.Collections
{
	using System;
	using System.Collections.Generic;
	using System.ComponentModel;
	using System.Diagnostics;
	using System.Reflection;
	using LorsaRa.Common.PropertyDefinitions;
	using LorsaRa.Common.Qualities;
	using LorsaRa.Common.XML;

	/// <summary>
	/// Symbolizes a dynamic property from a <see cref="DynamicProperties"/> class.
	/// </summary>
	[DebuggerDisplay("{Name}")]
	public abstract class DynamicProperty :
		ISerializable
	{
		#region Fields

		/// <summary>
		/// Represents a value of the <see cref="DynamicProperty"/> which is considered as "unset".
		/// </summary>
		public static readonly object UnsetValue = new object();

		/// <summary>
		/// Used to seperate a type full name from a simple name, i.e. TypeFullName:Name.
		/// </summary>
		public static readonly char TypeFullNameDelimiter = ':';

		private static Type _defaultOwnerType = typeof(DynamicProperties);
		private static Type _objectType = typeof(object);
		private static Type _IHaveDynamicPropertiesType = typeof(IHaveDynamicProperties);

		/// <summary>
		/// Used to seperate a dynamic property from a context it.
		/// </summary>
		public static readonly char ContextIdDelimiter = '@';

		private MetadataCollection _metadata;
		private List<Attribute> _attributes;

		private static Dictionary<int, DynamicProperty> _idToProperty =
			new Dictionary<int, DynamicProperty>();

		private static Dictionary<PropertyContextKey, DynamicProperty> _idAndContextToProperty =
			new Dictionary<PropertyContextKey, DynamicProperty>();

		private static Dictionary<PropertyKey, DynamicProperty> _fromNamePropertyCache =
			new Dictionary<PropertyKey, DynamicProperty>();

		private static Dictionary<string, DynamicProperty> _fullNameToProperty =
			new Dictionary<string, DynamicProperty>();

		private CoerceWriteValueDelegate _coerceWriteValue;
		private string _name;
		private string _fullName;
		private Type _ownerType;
		private Type _valueType;
		private TypeConverter _valueTypeConverter;
		private bool _isContextIndependent;
		private string _context;
		private bool _hasDefaultContext;
		private DynamicProperty _defaultContextProperty;
		private DynamicProperty _readOnlyProperty;
		private DynamicProperty _readWriteProperty;
		private CloneBehaviorModes _cloneBehavior;
		private bool _registerSubChanges;
		private bool _serializeValue;
		private Descriptor _descriptor;
		private EqualityComparison<object> _valueEqualityComparison;

		#endregion

		#region Constructors

		private DynamicProperty(string name, Type ownerType, Type valueType, object defaultValue, CoerceWriteValueDelegate coerceWriteValue, bool isContextIndependent, bool registerSubChanges)
		{
			ValidationHelper.ValidateNonNullOrEmptyArgument(name, "name");
			ValidationHelper.ValidateNonNullArgument(ownerType, "ownerType");
			ValidationHelper.ValidateNonNullArgument(valueType, "valueType");

			_name = name;
			_fullName = GetFullName(name, ownerType);
			_ownerType = ownerType;
			_valueType = valueType;
			// SetDefaultValue runs before the type converter is assigned, so ConvertValue receives
			// a null converter at this point.
			SetDefaultValue(defaultValue);

			_valueTypeConverter = TypeDescriptor.GetConverter(valueType);
			_coerceWriteValue = coerceWriteValue;

			_isContextIndependent = isContextIndependent;
			// A context-dependent property acts as its own default-context instance. Context
			// clones later point back to it.
			_hasDefaultContext = !isContextIndependent;

			_serializeValue = true;

			_cloneBehavior = CloneBehaviorModes.Clone;

			// Value types and strings have no inner state to track, so RegisterSubChanges is
			// forced off for them whatever the caller asked for.
			if (valueType.IsEnum || valueType.IsValueType || valueType == typeof(string))
			{
				registerSubChanges = false;
			}

			_registerSubChanges = registerSubChanges;

			if (!isContextIndependent)
			{
				_defaultContextProperty = this;
			}

			_metadata = new MetadataCollection();
		}

		#endregion

		#region Properties

		/// <summary>
		/// Gets the name of the <see cref="DynamicProperty"/> instance.
		/// </summary>
		public string Name
		{
			get
			{
				return _name;
			}
		}

		/// <summary>
		/// Gets the full name of the <see cref="DynamicProperty"/> instance in format
		/// {<see cref="OwnerType"/>}:{DynamicProperty.Name}.
		/// </summary>
		public string FullName
		{
			get
			{
				return _fullName;
			}
		}

		/// <summary>
		/// Gets value is <see cref="DynamicProperty"/> is context independent.
		/// </summary>
		/// <remarks>
		/// Value of this property set when the <see cref="DynamicProperty"/> is registered,
		/// and cannot be changed during the run time.
		/// </remarks>
		public bool IsContextIndependent
		{
			get
			{
				return _isContextIndependent;
			}
		}

		/// <summary>
		/// Gets the context instance on which the <see cref="DynamicProperty"/> instance is
		/// bounded to.
		/// </summary>
		public string Context
		{
			get
			{
				return _context;
			}
		}

		/// <summary>
		/// Gets value if the <see cref="DynamicProperty"/> instance bounded to the default
		/// context.
		/// </summary>
		public bool HasDefaultContext
		{
			get
			{
				return _hasDefaultContext;
			}
		}

		/// <summary>
		/// Gets the default context <see cref="DynamicProperty"/> instance.
		/// </summary>
		public DynamicProperty DefaultContextProperty
		{
			get
			{
				return _defaultContextProperty;
			}
		}

		/// <summary>
		/// Gets the read-only version of the <see cref="DynamicProperty"/> instance.
		/// </summary>
		public DynamicProperty ReadOnlyProperty
		{
			get
			{
				return _readOnlyProperty;
			}
		}

		/// <summary>
		/// Gets if the <see cref="DynamicProperty"/> instance is read-only.
		/// </summary>
		public abstract bool IsReadOnly { get; }

		/// <summary>
		/// Gets the owner type of this instance.
		/// </summary>
		public Type OwnerType
		{
			get
			{
				return _ownerType;
			}
		}

		/// <summary>
		/// Gets the value type of <see cref="DynamicProperty"/> instance.
		/// </summary>
		public Type ValueType
		{
			get
			{
				return _valueType;
			}
		}

		/// <summary>
		/// Gets the value <see cref="TypeConverter"/> of <see cref="DynamicProperty"/> instance.
		/// </summary>
		public TypeConverter ValueTypeConverter
		{
			get
			{
				return _valueTypeConverter;
			}
		}

		/// <summary>
		/// Gets the <see cref="CloneBehaviorModes"/> of the value when cloning the <see
		/// cref="DynamicProperty"/> instance.
		/// Default is <see cref="CloneBehaviorModes.Clone"/>.
		/// </summary>
		public CloneBehaviorModes CloneBehavior
		{
			get
			{
				return _cloneBehavior;
			}
			set
			{
				_cloneBehavior = value;
			}
		}

		/// <summary>
		/// Gets or sets the value <see cref="EqualityComparison{T}"/> of the <see
		/// cref="DynamicProperty"/> instance.
		/// </summary>
		public EqualityComparison<object> ValueEqualityComparison
		{
			get
			{
				return _valueEqualityComparison;
			}
			set
			{
				_valueEqualityComparison = value;
			}
		}

		/// <summary>
		/// Gets the <see cref="DynamicProperty"/> instance registers sub changes of the value.
		/// </summary>
		public bool RegisterSubChanges
		{
			get
			{
				return _registerSubChanges;
			}
		}

		/// <summary>
		/// Gets a lightweight property instance which can only lookup the current property values
		/// from a <see cref="DynamicProperties"/> instance but cannot get the default value or
		/// read-only, Name and FullName.
		/// </summary>
		public RegisteredProperty Property
		{
			get
			{
				return new RegisteredProperty(this);
			}
		}

		/// <summary>
		/// Gets if the <see cref="DynamicProperty"/> instance value should be serialized when
		/// serializing the owner instance.
		/// This propery value is only considered if none of the <see
		/// cref="DynamicProperty.PropertyChanged"/> are launched while changing the property value.
		/// </summary>
		public bool SerializeValue
		{
			get
			{
				return _serializeValue;
			}
			set
			{
				_serializeValue = value;
			}
		}

		/// <summary>
		/// Gets the unique Id for current <see cref="DynamicProperty"/> instance.
		/// </summary>
		public int Id
		{
			get;
			private set;
		}

		/// <summary>
		/// Gets or sets the <see cref="Func{T, TResult}"/> to clone a given value.
		/// If this value is not set, the default clone method will be used.
		/// </summary>
		public Func<object, object> CloneValueMethod
		{
			get;
			set;
		}

		/// <summary>
		/// Gets the default value of this <see cref="DynamicProperty"/> instance.
		/// </summary>
		public object DefaultValue
		{
			get;
			private set;
		}

		/// <summary>
		/// Gets value if the <see cref="DynamicProperty"/> instance has a default value.
		/// </summary>
		public bool HasDefaultValue
		{
			get
			{
				return !(DefaultValue == UnsetValue);
			}
		}

		/// <summary>
		/// Gets the <see cref="MetadataCollection"/> instance of this property.
		/// Use <see cref="LorsaRa.Common.Metadata"/> static class to access the dynamic properies
		/// pre-defined by the library.
		/// </summary>
		public MetadataCollection Metadata
		{
			get
			{
				return _metadata;
			}
		}

		/// <summary>
		/// Gets if the attribute collection <see cref="DynamicProperty.Attributes"/> contains any
		/// attributes.
		/// </summary>
		public bool HasAttributes
		{
			get
			{
				return (_attributes != null) && (_attributes.Count > 0);
			}
		}

		/// <summary>
		/// Gets the collection of <see cref="Attribute"/>s which are attached to this <see
		/// cref="DynamicProperty"/> instance.
		/// </summary>
		public IList<Attribute> Attributes
		{
			get
			{
				if (_attributes == null)
				{
					_attributes = new List<Attribute>();
				}

				return _attributes;
			}
		}

		/// <summary>
		/// Gets the <see cref="Attribute"/> array which is attached to this <see
		/// cref="DynamicProperty"/> instance.
		/// Returns null if the <see cref="DynamicProperty.HasAttributes"/> is false.
		/// </summary>
		public Attribute[] AttributesArray
		{
			get
			{
				if (HasAttributes)
				{
					return _attributes.ToArray();
				}

				return null;
			}
		}

		#endregion

		#region Events

		/// <summary>
		/// Occurs whenever the value of the <see cref="DynamicProperty"/> instance changes on a <see
		/// cref="DynamicProperties"/> instance.
		/// </summary>
		public event EventHandler<PropertyChangedEventArgs> PropertyChanged;

		#endregion

		#region Static Methods

		/// <summary>
		/// Creates and registers a new instance of a <see cref="DynamicProperty"/> according to a
		/// given specifications.
		/// </summary>
		/// <typeparam name="T">Type of property's value.</typeparam>
		/// <param name="name">Name of the property to be created.</param>
		/// <param name="ownerType">
		/// Type of the class which own that property and can contain its on <see
		/// cref="DynamicProperties"/> instance.
		/// </param>
		/// <param name="isContextIndependent">
		/// Context independent property will have the same value on all <see cref="DynamicProperties"/>
		/// instances which are contained by an instance of a class typeof <see cref="OwnerType"/>.
		/// A context dependent property, on contrary, can have different values on that instances.
		/// </param>
		/// <param name="defaultValue">Default value of the property</param>
		/// <param name="coerceWriteValue">
		/// Method which validates a value which property to be set to, validates the current value,
		/// and returns the value to be set (coerced or the same).
		/// </param>
		/// <param name="registerSubChanges">
		/// If value is true, <see cref="DynamicProperty"/> will also register property value's
		/// changes (not supportet yet).
		/// </param>
		/// <returns>
		/// Newly created <see cref="DynamicProperty"/>. If the value of the newly créated property
		/// will EVER be set to an unset value, then ReadOnly registration can be madeto avoid a
		/// value from an unset property to apear at run time.
		/// </returns>
		/// <remarks>
		/// Parameter <paramref name="name"/> must be unique within parameter <paramref
		/// name="ownerType"/>.
		/// </remarks>
		public static DynamicProperty Register<T>(string name, Type ownerType, T defaultValue, bool isContextIndependent = true, CoerceWriteValueDelegate coerceWriteValue = null, bool registerSubChanges = true)
		{
			ReadWrite readWriteProperty = new ReadWrite(name, ownerType, typeof(T), defaultValue, coerceWriteValue, isContextIndependent, registerSubChanges);
			Register(readWriteProperty, null, readWriteProperty.FullName);
			return readWriteProperty;
		}

		/// <summary>
		/// Creates and registers a new instance of a <see cref="DynamicProperty"/> according to a
		/// given specifications, with the owner type <see cref="DynamicProperties"/>.
		/// </summary>
		/// <typeparam name="T">Type of property's value.</typeparam>
		/// <param name="name">Name of the property to be created.</param>
		/// <param name="isContextIndependent">
		/// Context independent property will have the same value on all <see cref="DynamicProperties"/>
		/// instances, while a context dependent property will have different values on all
		/// different <see cref="DynamicProperties"/> instances.
		/// </param>
		/// <param name="defaultValue">Default value of the property</param>
		/// <param name="coerceWriteValue">
		/// Method which validates a value which property to be set to, validates the current value,
		/// and returns the value to be set (coerced or the same).
		/// </param>
		/// <param name="registerSubChanges">
		/// If value is true, <see cref="DynamicProperty"/> will also register property value's
		/// changes (not supportet yet).
		/// </param>
		/// <returns>
		/// Newly created <see cref="DynamicProperty"/>. If the value of the newly créated property
		/// will EVER be set to an unset value, then ReadOnly registration can be madeto avoid a
		/// value from an unset property to apear at run time.
		/// </returns>
		public static DynamicProperty Register<T>(string name, T defaultValue, bool isContextIndependent = true, CoerceWriteValueDelegate coerceWriteValue = null, bool registerSubChanges = true)
		{
			ReadWrite readWriteProperty = new ReadWrite(name, _defaultOwnerType, typeof(T), defaultValue, coerceWriteValue, isContextIndependent, registerSubChanges);
			Register(readWriteProperty, null, readWriteProperty.FullName);
			return readWriteProperty;
		}

		/// <summary>
		/// Creates and registers a new instance of a <see cref="DynamicProperty"/> according to a
		/// given specifications.
		/// This method is used when the default value should be obtained by the parent class of the
		/// <see cref="DynamicProperty.OwnerType"/>.
		/// </summary>
		/// <typeparam name="T">Type of property's value.</typeparam>
		/// <param name="name">Name of the property to be created.</param>
		/// <param name="ownerType">
		/// Type of the class which own that property and can contain its on <see
		/// cref="DynamicProperties"/> instance.
		/// </param>
		/// <param name="inheritsValue">
		/// Reserved; the value is currently ignored.
		/// </param>
		/// <param name="isContextIndependent">
		/// Context independent property will have the same value on all <see cref="DynamicProperties"/>
		/// instances which are contained by an instance of a class typeof <see cref="OwnerType"/>.
		/// A context dependent property, on contrary, can have different values on that instances.
		/// </param>
		/// <param name="coerceWriteValue">
		/// Method which validates a value which property to be set to, validates the current value,
		/// and returns the value to be set (coerced or the are same).
		/// </param>
		/// <param name="registerSubChanges">
		/// If value is true, <see cref="DynamicProperty"/> will also register property value's
		/// changes (not supportet yet).
		/// </param>
		/// <returns>
		/// Newly created <see cref="DynamicProperty"/> which value is set to unset (<see
		/// cref="DynamicProperty.UnsetValue"/>).
		/// </returns>
		/// <remarks>
		/// Parameter <paramref name="name"/> must be unique within parameter <paramref
		/// name="ownerType"/>.
		/// </remarks>
		public static DynamicProperty RegisterUnset<T>(string name, Type ownerType, bool inheritsValue = false, bool isContextIndependent = true, CoerceWriteValueDelegate coerceWriteValue = null, bool registerSubChanges = true)
		{
			ReadWrite readWriteProperty = new ReadWrite(name, ownerType, typeof(T), UnsetValue, coerceWriteValue, isContextIndependent, registerSubChanges);
			Register(readWriteProperty, null, readWriteProperty.FullName);
			return readWriteProperty;
		}

		/// <summary>
		/// Creates and registers a new instance of a <see cref="DynamicProperty"/> according to a
		/// given specifications.
		/// This method is used when the default value should be obtained by the parent class of the
		/// <see cref="DynamicProperty.OwnerType"/>.
		/// </summary>
		/// <typeparam name="T">Type of property's value.</typeparam>
		/// <param name="name">Name of the property to be created.</param>
		/// <param name="inheritsValue">
		/// Reserved; the value is currently ignored.
		/// </param>
		/// <param name="isContextIndependent">
		/// Context independent property will have the same value on all <see cref="DynamicProperties"/>
		/// instances while a context dependent property can have different values on all different
		/// <see cref="DynamicProperties"/> instances.
		/// </param>
		/// <param name="coerceWriteValue">
		/// Method which validates a value which property to be set to, validates the current value,
		/// and returns the value to be set (coerced or the are same).
		/// </param>
		/// <param name="registerSubChanges">
		/// If value is true, <see cref="DynamicProperty"/> will also register property value's
		/// changes (not supportet yet).
		/// </param>
		/// <returns>
		/// Newly created <see cref="DynamicProperty"/> which value is set to unset (<see
		/// cref="DynamicProperty.UnsetValue"/>).
		/// </returns>
		public static DynamicProperty RegisterUnset<T>(string name, bool inheritsValue = false, bool isContextIndependent = true, CoerceWriteValueDelegate coerceWriteValue = null, bool registerSubChanges = true)
		{
			ReadWrite readWriteProperty = new ReadWrite(name, _defaultOwnerType, typeof(T), UnsetValue, coerceWriteValue, isContextIndependent, registerSubChanges);
			Register(readWriteProperty, null, readWriteProperty.FullName);
			return readWriteProperty;
		}

		public static DynamicProperty RegisterInitilized<T>(string name, T defaultValue, bool isReadOnly, IValue<string> translatedName = null, object group = null, IQuality quality = null, IQuality displayQuality = null)
		{
			// The owner is always DynamicProperties, and the read-only flag is recorded only in
			// the metadata. The returned property itself is a read-write one.
			DynamicProperty result = Register(name, typeof(DynamicProperties), defaultValue);
			LorsaRa.Common.Metadata.IsReadOnly.SetValue(result.Metadata, isReadOnly);
			if (translatedName != null)
				LorsaRa.Common.Metadata.Name.SetValue(result.Metadata, translatedName);
			if (group != null)
				LorsaRa.Common.Metadata.Group.SetValue(result.Metadata, group);
			if (quality != null)
				LorsaRa.Common.Metadata.Quality.SetValue(result.Metadata, quality);
			if (displayQuality != null)
				LorsaRa.Common.Metadata.DisplayQuality.SetValue(result.Metadata, displayQuality);

			return result;
		}

		/// <summary>
		/// Creates and registers a read only instance of a <see cref="DynamicProperty"/> created
		/// of a default or an unset value.
		/// </summary>
		/// <typeparam name="T">Type of a property value.</typeparam>
		/// <param name="name">Name of the property.</param>
		/// <param name="ownerType">
		/// Type of the <see cref="DynamicProperty.OwnerType"/> the <see cref="DynamicProperty"/>
		/// instance to be of.
		/// </param>
		/// <param name="readWriteProperty">
		/// Read-write <see cref="DynamicProperty"/> instance which is bounded to <see
		/// cref="DynamicProperty.ReadOnlyProperty"/>.
		/// </param>
		/// <param name="defaultValue">Default value of the property.</param>
		/// <param name="isContextIndependent">
		/// Context independent property will have the same value on all <see cref="DynamicProperties"/>
		/// instances while a context dependent property can have different values on all different
		/// <see cref="DynamicProperties"/> instances.
		/// </param>
		/// <param name="coerceWriteValue">
		/// Method which validates a value which property to be set to, validates the current value,
		/// and returns the value to be set (coerced or the are same).
		/// </param>
		/// <returns>
		/// Newly created read-only <see cref="DynamicProperty"/> which value is set to default or
		/// unset (<see cref="DynamicProperty.UnsetValue"/>) value.
		/// </returns>
		public static DynamicProperty RegisterReadOnly<T>(string name, Type ownerType, out DynamicProperty readWriteProperty, T defaultValue, bool isContextIndependent = true, CoerceWriteValueDelegate coerceWriteValue = null, bool registerSubChanges = true)
		{
			readWriteProperty = Register(name, ownerType, defaultValue, isContextIndependent, coerceWriteValue, registerSubChanges);
			string fullName = readWriteProperty.FullName;
			string fullNameTest = GetFullName(name, typeof(DynamicProperties));
			// Removing the read-write property's id and full-name entries lets the read-only
			// property take over the same full name, which CheckUnregistered in the next Register
			// call would otherwise reject. The read-write property keeps its Id value, but FromId
			// no longer returns it.
			_idToProperty.Remove(readWriteProperty.Id);
			_fullNameToProperty.Remove(fullName);

			DynamicProperty result = new ReadOnly(
				readWriteProperty as ReadWrite, defaultValue);
			// The read-only property shares the metadata collection and attribute list with its
			// read-write twin, so metadata set through either one is visible on both.
			result._metadata = readWriteProperty.Metadata;
			result._attributes = readWriteProperty.Attributes as List<Attribute>;
			// The read-only property receives the next id and becomes the only entry under the
			// full name, so FromFullName returns it and not the read-write property.
			Register(readWriteProperty, result, fullName);
			return result;
		}

		#endregion

		#region Methods

		/// <summary>
		/// Returns a <see cref="DynamicProperty"/> instance of a given context.
		/// </summary>
		/// <param name="context">Context of the <see cref="DynamicProperty"/> instance.</param>
		/// <returns>
		/// Existing or created <see cref="DynamicProperty"/> instance of a given context.
		/// </returns>
		public DynamicProperty ForContext(string context)
		{
			return ForContext(context, DefaultValue, true);
		}

		/// <summary>
		/// Returns a <see cref="DynamicProperty"/> instance of a given context.
		/// </summary>
		/// <param name="context">Context of the <see cref="DynamicProperty"/> instance.</param>
		/// <param name="defaultValue">Default value of the new created instance.</param>
		/// <param name="setDefaultValue">
		/// If defaultValue shuld be set to <see cref="DynamicProperty.DefaultValue"/> property.
		/// </param>
		/// <returns>
		/// Existing or created <see cref="DynamicProperty"/> instance of a given context.
		/// </returns>
		protected DynamicProperty ForContext(string context, object defaultValue, bool setDefaultValue)
		{
			if (IsContextIndependent)
			{
				throw new NotSupportedException(string.Format("Parent {0} is context independent.", FullName));
			}

			// Context is null on the default-context property, so calling this with a null context
			// returns this before the argument check runs.
			if (string.Equals(Context, context))
			{
				return this;
			}

			ValidationHelper.ValidateNonNullOrEmptyArgument(context, "context");

			// A context clone has no default context, but it still points to the original property
			// through DefaultContextProperty, so asking it for the original's context returns the
			// original.
			if (!HasDefaultContext)
			{
				if (string.Equals(DefaultContextProperty.Context, context))
				{
					return DefaultContextProperty;
				}
			}

			DynamicProperty result = FromIdAndContext(Id, context);

			if (result != null)
			{
				return result;
			}

			// The context variant may already be registered under the name "FullName@context",
			// either by this method or by a direct Register call. Looking it up first avoids a
			// duplicate registration, which CheckUnregistered would throw on.
			result = FromFullName(ReplaceContext(FullName, context), false, false);

			if (result == null)
			{
				// The registered instance under the plain full name is cloned, not this instance.
				// When a read-only form exists, that lookup returns the read-only property, so its
				// read-write twin is cloned and registered alongside it.
				result = FromFullName(FullName, false, true);
				result = result.CloneForContext(context, defaultValue, setDefaultValue);

				if (result.IsReadOnly)
				{
					var readWrite = result._readWriteProperty.CloneForContext(context, defaultValue, setDefaultValue);
					Register(readWrite, result, readWrite.FullName);
				}
				else
				{
					Register(result, null, result.FullName);
				}

				// Variants are cached by the parent Id. Later calls then skip the string building
				// and the full-name lookup.
				_idAndContextToProperty[new PropertyContextKey() { PropertyId = Id, ContextName = context }] = result;
			}

			return result;
		}

		private DynamicProperty CloneForContext (string context, object defaultValue, bool setDefaultValue)
		{
			DynamicProperty result = MemberwiseClone() as DynamicProperty;
			result._context = context;
			// context.Equals(null) is false for any non-null string, and a null context throws
			// here. So a cloned context property never reports a default context.
			result._hasDefaultContext = context.Equals(null);
			result._name = ReplaceContext(Name, context);
			result._fullName = ReplaceContext(FullName, context);
			result._metadata = _metadata.Clone();
			result._descriptor = null;
			result._attributes = (_attributes == null) ? null : new List<Attribute>(_attributes);
			if (setDefaultValue)
			{
				result.SetDefaultValue(defaultValue);
			}

			return result;
		}

		/// <summary>
		/// Registers an instance of <see cref="DynamicProperty"/> in the static methods of <see
		/// cref="DynamicProperty"/> class.
		/// </summary>
		/// <param name="readWriteProperty">Read-write <see cref="DynamicProperty"/> instance.</param>
		/// <param name="readOnlyProperty">Read-only <see cref="DynamicProperty"/> instance.</param>
		/// <param name="fullName">
		/// Unique key by which <see cref="DynamicProperty"/> instances will be registered in <see
		/// cref="FromFullName"/> method.
		/// </param>
		public static void Register(DynamicProperty readWriteProperty, DynamicProperty readOnlyProperty, string fullName)
		{
			ValidationHelper.ValidateNonNullArgument(readWriteProperty, "readWriteProperty");
			CheckUnregistered(fullName);
			if (readOnlyProperty == null)
			{
				// Ids come from the current count of the id table. Entries removed by
				// RegisterReadOnly shrink that count, so a later registration can get an id that
				// is already taken and overwrite its entry. For example, with ids 0..4 registered,
				// removing id 4 gives a count of 4, and the next property reuses id 4.
				var id = _idToProperty.Count;
				_idToProperty[id] = readWriteProperty;
				readWriteProperty.Id = id;
				_fullNameToProperty[fullName] = readWriteProperty;
			}
			else
			{
				if (readOnlyProperty.FullName != fullName)
				{
					throw new ArgumentException(string.Format(
						
						"FullName ({0}) must be the same as readWriteProperty has ({1}).",
						readOnlyProperty.FullName,
						fullName),
						
						"readOnlyProperty");
				}

				var id = _idToProperty.Count;
				_idToProperty[id] = readOnlyProperty;
				readOnlyProperty.Id = id;
				_fullNameToProperty[fullName] = readOnlyProperty;
			}

			readWriteProperty._readOnlyProperty = readOnlyProperty;
		}

		/// <summary>
		/// Gets the full name of a <see cref="DynamicProperty"/> from its name and owner type.
		/// </summary>
		/// <param name="name">Name of a <see cref="DynamicProperty"/>.</param>
		/// <param name="ownerType">
		/// Owner type of a <see cref="DynamicProperty"/>.
		/// </param>
		/// <returns>
		/// Correspoding FullName of a <see cref="DynamicProperty"/> instance with the given name, and
		/// owner type, i.e. {<see cref="DynamicProperty.OwnerType"/>}:{<see
		/// cref="DynamicProperty.Name"/>}.
		/// </returns>
		public static string GetFullName(string name, Type ownerType)
		{
			// Dots in the owner type name become underscores, so ':' is the only separator. For
			// example, LorsaRa.Common.Foo with name "Bar" gives "LorsaRa_Common_Foo:Bar".
			return ownerType.FullName.Replace('.', '_') + TypeFullNameDelimiter + name;
		}

		/// <summary>
		/// Validates if <paramref name="fullName"/> is not already used by an existing <see
		/// cref="DynamicProperty"/>.
		/// </summary>
		/// <param name="fullName">FullName to be validated.</param>
		protected static void CheckUnregistered(string fullName)
		{
			if (_fullNameToProperty.ContainsKey(fullName))
			{
				throw new NotSupportedException(string.Format("Property {0} is already registered.", fullName));
			}
		}

		/// <summary>
		/// Replaces context delimiter and context id in a given string e.g. PropertyFullName = PropertyFullName@oldContext.
		/// </summary>
		/// <param name="name">String into which context delimiter and id should be replaced</param>
		/// <param name="context">Context id which should be inserted after delimiter</param>
		/// <returns>Specified name e.g. PropertyFullName@oldContext to PropertyFullName@newContext</returns>
		protected static string ReplaceContext(string name, string context)
		{
			string parentContext = GetContextId(name);
			if (parentContext != null)
			{
				// Everything after the first '@' is replaced. For example, "A_B:X@old" with
				// context "new" becomes "A_B:X@new". A null context leaves a trailing "@".
				name = name.Substring(0, name.IndexOf(ContextIdDelimiter) + 1) + context;
			}
			else if (context != null)
			{
				name = name + ContextIdDelimiter + context;
			}

			return name;
		}

		/// <summary>
		/// Gets context id from context dependent <paramref name="name"/> of a <see
		/// cref="DynamicProperty"/>.
		/// </summary>
		protected static string GetContextId(string name)
		{
			string contextId = null;
			int contextIdDelimiterPosition = name.IndexOf(ContextIdDelimiter);
			if (contextIdDelimiterPosition >= 0)
			{
				contextId = name.Substring(contextIdDelimiterPosition + 1);
			}

			return contextId;
		}

		/// <summary>
		/// Loockup for registered dynamic property by its FullName or just Name.
		/// </summary>
		/// <param name="name">Properly of dynamic property to loockup for</param>
		/// <param name="ownerType">Type of the property owner</param>
		/// <param name="ignoreCase">Indicate if property full name case should be respected</param>
		/// <param name="throwExceptionIfKeyNotFound">
		/// Indicates if a <see cref="KeyNotFoundException"/> should be thrown when key to be found
		/// wan not found
		/// </param>
		/// <returns>Dynamic property found by proper key</returns>
		public static DynamicProperty FromNameOrFullName(string name, Type ownerType, bool ignoreCase, bool throwExceptionIfKeyNotFound)
		{
			// A ':' in the name is taken to mean the name already carries the owner type prefix.
			if (name.IndexOf(TypeFullNameDelimiter) >= 0)
				return FromFullName(name, ignoreCase, throwExceptionIfKeyNotFound);
			return FromName(name, ownerType, ignoreCase, throwExceptionIfKeyNotFound);
		}

		/// <summary>
		/// Loockup for registered dynamic property by its Name.
		/// </summary>
		/// <param name="name">Properly of dynamic property to loockup for</param>
		/// <param name="ownerType">Type of the property owner</param>
		/// <param name="ignoreCase">Indicate if property full name case should be respected</param>
		/// <param name="throwExceptionIfKeyNotFound">
		/// Indicates if a <see cref="KeyNotFoundException"/> should be thrown when key to be found
		/// wan not found
		/// </param>
		/// <returns>Dynamic property found by proper key</returns>
		public static DynamicProperty FromName(string name, Type ownerType, bool ignoreCase, bool throwExceptionIfKeyNotFound)
		{
			ValidationHelper.ValidateNonNullOrEmptyArgument(name, "name");
			ValidationHelper.ValidateNonNullArgument(ownerType, "ownerType");
			var key = new PropertyKey(name, ownerType);
			DynamicProperty property;
			if (_fromNamePropertyCache.TryGetValue(key, out property))
				return property;

			// On a miss, the lookup walks up the base types until it reaches object. A property
			// registered on a base type therefore resolves for derived owner types, and the result
			// is cached under the derived key.
			property = FromFullName(GetFullName(name, ownerType), ignoreCase, false);
			if (property == null)
			{
				// Lookups for interface types also need this branch, because their BaseType is
				// null. Such a miss recurses with a null owner type and fails in the argument
				// check.
				if (ownerType == _objectType)
				{
					if (throwExceptionIfKeyNotFound)
						throw new KeyNotFoundException(string.Format("Property {0} is not registered.", name));
				}
				else
				{
					property = FromName(name, ownerType.BaseType, ignoreCase, throwExceptionIfKeyNotFound);
					if (property != null)
					{
						_fromNamePropertyCache[key] = property;
					}
				}
			}
			else
			{
				_fromNamePropertyCache[key] = property;
			}

			return property;
		}

		/// <summary>
		/// Looks up for a <see cref="DynamicProperty"/> instance by its full name.
		/// </summary>
		/// <param name="fullName">Full name of the <see cref="DynamicProperty"/>.</param>
		/// <param name="ignoreCase">
		/// If false, full name must match exctly the name of a <see cref="DynamicProperty"/>
		/// instance.
		/// </param>
		/// <param name="throwExceptionIfKeyNotFound">
		/// If true and if a <see cref="DynamicProperty"/> instance cannot be found with the
		/// specifed full name an exception is thrown.
		/// </param>
		/// <returns>Found <see cref="DynamicProperty"/> instance.</returns>
		public static DynamicProperty FromFullName(string fullName, bool ignoreCase, bool throwExceptionIfKeyNotFound)
		{
			// A case-insensitive lookup scans every id entry and returns the first match. Entries
			// removed from the id table by RegisterReadOnly are never found this way.
			if (ignoreCase)
			{
				foreach (var kvp in _idToProperty)
				{
					if (kvp.Value.FullName.Equals(fullName, StringComparison.OrdinalIgnoreCase))
					{
						return kvp.Value;
					}
				}
			}
			else
			{
				DynamicProperty property;
				if (_fullNameToProperty.TryGetValue(fullName, out property))
				{
					return property;
				}
			}

			if (throwExceptionIfKeyNotFound)
			{
				throw new KeyNotFoundException(string.Format("Property with name {0} (case insensitive) was not found.", fullName));
			}
			else
			{
				return null;
			}
		}

		/// <summary>
		/// Looks up for a <see cref="DynamicProperty"/> instance by its Id.
		/// </summary>
		/// <param name="id">Id of the <see cref="DynamicProperty"/>.</param>
		/// <param name="throwExceptionIfKeyNotFound">
		/// If true and if a <see cref="DynamicProperty"/> instance cannot be found with the
		/// specifed Id an exception is thrown.
		/// </param>
		/// <returns>Found <see cref="DynamicProperty"/> instance.</returns>
		public static DynamicProperty FromId(int id, bool throwExceptionIfKeyNotFound)
		{
			DynamicProperty result = null;

			if ((!_idToProperty.TryGetValue(id, out result)) && throwExceptionIfKeyNotFound)
			{
				throw new KeyNotFoundException(string.Format("Property with id {0} was not found.", id));
			}

			return result;
		}

		/// <summary>
		/// Gets the if the value is equal to the value <see cref="UnsetValue"/>.
		/// </summary>
		/// <param name="value">Value to be validated if it is unset value.</param>
		/// <returns>True if the given value is unset value.</returns>
		public static bool IsUnsetValue(object value)
		{
			return value == UnsetValue;
		}

		/// <summary>
		/// Returns a filter which evaluate if a <see cref="DynamicProperty"/> should be used as a
		/// value in a collection which implements <see cref="IEnumerable{T}"/> interface.
		/// </summary>
		/// <param name="includeProperties">Collection of properties which should be exclusively included, can be null.</param>
		/// <param name="excludeProperties">Collection of properties which should be excluded, can be null.</param>
		/// <returns>Predicate function.</returns>
		public static Predicate<DynamicProperty> GetFilter(IEnumerable<DynamicProperty> includeProperties, IEnumerable<DynamicProperty> excludeProperties)
		{
			return key => (includeProperties == null || Helper.Contains(includeProperties, key, null)) && (excludeProperties == null || !Helper.Contains(excludeProperties, key, null));
		}

		/// <summary>
		/// Returns a <see cref="DynamicProperty"/> value filter from specified property array and a specified filter type.
		/// </summary>
		/// <param name="include">If filter should include or exlude properies.</param>
		/// <param name="properties">Properties to be included or excluded by the filter.</param>
		/// <returns>Properties filter.</returns>
		public static Predicate<DynamicProperty> GetFilter(bool include, params DynamicProperty[] properties)
		{
			return GetFilter(include ? properties : null, include ? null : properties);
		}

		#endregion Static Methods
		#region Public Methods

		/// <summary>
		/// Gets the name under which the <see cref="DynamicProperty"/> instance is known to a given <see
		/// cref="DynamicProperties"/> instance.
		/// </summary>
		/// <param name="dynamicProperties"><see cref="DynamicProperties"/> instance.</param>
		/// <returns>The name if the instance is of the owner type, otherwise the full name.</returns>
		public string GetName(DynamicProperties dynamicProperties)
		{
			string result;

			if (OwnerType.IsInstanceOfType(dynamicProperties))
			{
				result = Name;
			}
			else
			{
				result = FullName;
			}

			return result;
		}

		/// <summary>
		/// Gets a property <see cref="System.ComponentModel.PropertyDescriptor"/> for the <see
		/// cref="DynamicProperty"/> instance.
		/// </summary>
		/// <returns>A property <see cref="System.ComponentModel.PropertyDescriptor"/>.</returns>
		public Descriptor GetDescriptor()
		{
			if (_descriptor == null)
			{
				_descriptor = new Descriptor(this);
			}

			return _descriptor;
		}

		/// <summary>
		/// Converts a specified value .
		/// </summary>
		/// <param name="value">Value which wants to be converted.</param>
		/// <returns>Converted value.</returns>
		public object ConvertValue(object value)
		{
			if (!IsUnsetValue(value))
			{
				value = TypeHelper.ConvertTo(value, ValueType, ValueTypeConverter);
			}

			return value;
		}

		public bool ValueEquals(object value1, object value2)
		{
			EqualityComparison<object> comparison = ValueEqualityComparison;
			if (comparison != null)
				return comparison(value1, value2);

			return object.Equals(value1, value2);
		}

		#endregion

		#region Overrides Methods

		/// <summary>
		/// Returns the full name of the <see cref="DynamicProperty"/> instance.
		/// </summary>
		/// <returns>The full name of the <see cref="DynamicProperty"/> instance.</returns>
		public override string ToString()
		{
			return FullName;
		}

		/// <summary>
		/// Gets value if a given object is equal to the <see cref="DynamicProperty"/> instance.
		/// </summary>
		/// <param name="obj">Object to be evaluated.</param>
		/// <returns>True if a given object is equal.</returns>
		public override bool Equals(object obj)
		{
			DynamicProperty property = obj as DynamicProperty;

			if (property == null)
			{
				return base.Equals(obj);
			}

			// Equality and hash code both depend only on FullName, so a read-only property and its
			// read-write twin compare equal.
			return FullName == property.FullName;
		}

		/// <summary>
		/// Gets a hash code of the <see cref="DynamicProperty"/> instance.
		/// The <see cref="FullName"/> property is used to create a hash code.
		/// </summary>
		/// <returns>A has code of the object dynamic prop.</returns>
		public override int GetHashCode()
		{
			return FullName.GetHashCode();
		}

		#endregion

		#region Public Properties

		public CoerceWriteValueDelegate CoerceWriteValue
		{
			get
			{
				return _coerceWriteValue;
			}
		}

		#endregion

		#region Value Coercion Methods

		public static object CoerceWriteValidateNonNull(DynamicProperties dynamicProperties, DynamicProperty property, object newValue, object oldValue)
		{
			ValidationHelper.ValidateNonNullArgument(newValue, property.Name);
			return newValue;
		}

		public static CoerceWriteValueDelegate CoerceWriteValidate(System.Action<object, string> validateNewValue, bool skipUnsetValue = true)
		{
			return (dynamicProperties, property, newValue, oldValue) =>
			{
				// With skipUnsetValue true, clearing the property to UnsetValue bypasses the
				// validator.
				if ((!skipUnsetValue) || (!IsUnsetValue(newValue)))
				{
					validateNewValue(newValue, property.Name);
				}

				return newValue;
			};
		}

		public static CoerceWriteValueDelegate CoerceWriteValidate<T>(T baseValue, ComparisonOperators operation)
		{
			// The cast to T throws InvalidCastException when a written value is not of type T.
			return CoerceWriteValidate(
				(value, name) => ValidationHelper.ValidateArgument((T)value, baseValue, operation, name),
				true);
		}

		#endregion

		#region Internal Methods

		/// <summary>
		/// Raises the <see cref="DynamicProperty.PropertyChanged"/> event.
		/// </summary>
		/// <param name="sender">Sender of the event.</param>
		/// <param name="e"><see cref="PropertyChangedEventArgs"/> containing event data.</param>
		internal void OnPropertyChanged(DynamicProperties sender, PropertyChangedEventArgs e)
		{
			if (PropertyChanged != null)
			{
				PropertyChanged(sender, e);
			}
		}

		#endregion

		#region ISerializable Implementation

		/// <summary>
		/// Serializes <see cref="DynamicProperty"/> and adds serialization values to <paramref
		/// name="data"/>.
		/// </summary>
		/// <param name="data">Serialization data to be added with the serialization values.</param>
		public void Serialize(ISerializationData data)
		{
			data.AddReferenceType(FullName, "FullName");
		}

		#endregion

		#region Private And Internal Methods And Fields

		/// <summary>
		/// Sets the Default value for the instance.
		/// </summary>
		/// <param name="defaultValue">Default value to be used as a default for the <see cref="DynamicProperty"/> instance.</param>
		public void SetDefaultValue(object defaultValue)
		{
			if (!IsUnsetValue(defaultValue))
			{
				DefaultValue = ConvertValue(defaultValue);
				// Each call adds another DefaultValueAttribute without removing the previous one,
				// so calling this more than once leaves several on the property.
				Attributes.Add(new DefaultValueAttribute(DefaultValue));
			}
			else
			{
				DefaultValue = defaultValue;
				Helper.Remove(Attributes, a => a is DefaultValueAttribute);
			}
		}

		/// <summary>
		/// Returns false when the value was left unchanged: when the behaviour is not Clone, or
		/// when the value cannot be cloned. A custom CloneValueMethod takes precedence over the
		/// cloning interfaces, and ICloneableWithContext takes precedence over ICloneable.
		/// </summary>
		protected internal bool CloneValue(ref object value, object context = null)
		{
			if (CloneBehavior != CloneBehaviorModes.Clone)
				{ return false; }

			if (CloneValueMethod != null)
			{
				value = CloneValueMethod(value);
				return true;
			}

			if (value is ICloneableWithContext)
			{
				value = LorsaRa.Common.Helper.CloneWithContext(value as ICloneableWithContext, context);
				return true;
			}

			if (value is ICloneable)
			{
				value = ((ICloneable)value).Clone();
				return true;
			}

			return false;
		}

		/// <summary>
		/// Looks up for a <see cref="DynamicProperty"/> instance bu its id and context.
		/// </summary>
		/// <param name="id">Id of the dynamic property.</param>
		/// <param name="context">Context of the dynamic property.</param>
		/// <returns>A <see cref="DynamicProperty"/> instance which corresponds to a given id and context.</returns>
		private static DynamicProperty FromIdAndContext(int id, string context)
		{
			DynamicProperty result = null;
			_idAndContextToProperty.TryGetValue(new PropertyContextKey()
			{
				PropertyId = id,
				ContextName = context
			}, out result);

			return result;
		}

		#endregion

		#region Inner Classes

		private struct PropertyKey :
			IEquatable<PropertyKey>
		{
			public PropertyKey(string name, Type type)
				: this()
			{
				this.Name = name;
				this.Type = type;
			}

			public string Name
			{
				get;
				private set;
			}

			public Type Type
			{
				get;
				private set;
			}

			public bool Equals(PropertyKey other)
			{
				return
					string.Equals(Name, other.Name) &&
					Type == other.Type;
			}

			public override int GetHashCode()
			{
				// The type is left out of the hash, so keys with the same name but different owner
				// types share a bucket and are told apart only by Equals.
				return Name.GetHashCode();
			}

			public override bool Equals(object obj)
			{
				if (!(obj is PropertyKey))
				{
					return false;
				}

				PropertyKey key = (PropertyKey)obj;

				return
					string.Equals(Name, key.Name) &&
					Type == key.Type;
			}
		}

		private struct PropertyContextKey :
			IEquatable<PropertyContextKey>,
			IComparable<PropertyContextKey>,
			IComparable
		{
			public int PropertyId;
			public string ContextName;

			public override int GetHashCode()
			{
				// Hashing on the id alone puts all contexts of one property into the same bucket,
				// and Equals then tells them apart by context name.
				return PropertyId;
			}

			public bool Equals(PropertyContextKey other)
			{
				return
					PropertyId == other.PropertyId &&
					ContextName == other.ContextName;
			}

			public override bool Equals(object obj)
			{
				return obj is PropertyContextKey && Equals((PropertyContextKey)obj);
			}

			/// <summary>
			/// Ordering looks at the id only, so two keys that differ only by context compare as
			/// equal here even though Equals says they differ.
			/// </summary>
			public int CompareTo(PropertyContextKey other)
			{
				return PropertyId.CompareTo(other.PropertyId);
			}

			public int CompareTo(object obj)
			{
				return PropertyId.CompareTo(((PropertyContextKey)obj).PropertyId);
			}
		}

		#endregion Private And Internal Methods And Fields

		#region Inner Classes

		/// <summary>
		/// Readable and writable instance of a <see cref="DynamicProperty"/>.
		/// </summary>
		public class ReadWrite : DynamicProperty
		{
			#region Constructors

			public ReadWrite(string name, Type ownerType, Type valueType, object defaultValue, CoerceWriteValueDelegate coerceWriteValue, bool isContextIndependent, bool registerSubChanges)
				: base(name, ownerType, valueType, defaultValue, coerceWriteValue, isContextIndependent, registerSubChanges)
			{}

			#endregion

			#region Properties

			/// <summary>
			/// Gets that the value in this <see cref="DynamicProperty"/> instance is read-only.
			/// This is always false.
			/// </summary>
			public override bool IsReadOnly
			{
				get
				{
					return false;
				}
			}

			#endregion

			#region IObjectActivator Implementation

			public class Activator : IObjectActivator
			{
				#region IObjectActivator Members

				public bool CanFillProperties
				{
					get
					{
						return false;
					}
				}

				public object CreateObject(IDeserializationData data)
				{
					DynamicProperty property = FromFullName(
						data.GetPropertyValue("FullName") as string,
						false,
						true);
					if (property.IsReadOnly)
					{
						property = property._readWriteProperty;
					}
					return property as ReadWrite;
				}

				public void FillProperties(IDeserializationData data, object item)
				{
					throw new NotSupportedException();
				}

				#endregion
			}

			#endregion
		}

		private class ReadOnly : DynamicProperty
		{
			public ReadOnly(ReadWrite readWriteProperty, object defaultValue)
				: base(
					readWriteProperty.Name,
					readWriteProperty.OwnerType,
					readWriteProperty.ValueType,
					defaultValue,
					readWriteProperty.CoerceWriteValue,
					readWriteProperty.IsContextIndependent,
					readWriteProperty.RegisterSubChanges)
			{
				_readWriteProperty = readWriteProperty;
			}

			#region Properties

			/// <summary>
			/// Gets that the value in this <see cref="DynamicProperty"/> instance is read-only.
			/// This is always true.
			/// </summary>
			public override bool IsReadOnly
			{
				get
				{
					return true;
				}
			}

			#endregion
		}

		/// <summary>
		/// Descriptor of a <see cref="DynamicProperty"/> instance.
		/// </summary>
		public class Descriptor :
			PropertyDescriptor
		{
			private DynamicProperty _property;

			/// <summary>
			/// Creates an instance of <see cref="Descriptor"/> class.
			/// </summary>
			/// <param name="property">The <see cref="DynamicProperty"/> instance.</param>
			public Descriptor(DynamicProperty property) : base(property.Name, property.AttributesArray)
			{
				_property = property;
			}

			#region Public Properties

			/// <summary>
			/// Gets the <see cref="DynamicProperty"/> instance.
			/// </summary>
			public DynamicProperty Property
			{
				get
				{
					return _property;
				}
			}

			/// <summary>
			/// Gets the type of the component this property is bound to.
			/// </summary>
			public override Type ComponentType
			{
				get
				{
					// Every descriptor reports DynamicProperties as its component type, whatever
					// the property's owner type is.
					return _defaultOwnerType;
				}
			}

			/// <summary>
			/// Gets a value indicating whether this property is read-only.
			/// </summary>
			public override bool IsReadOnly
			{
				get
				{
					return Property.IsReadOnly;
				}
			}

			/// <summary>
			/// Gets the type of the property.
			/// </summary>
			public override Type PropertyType
			{
				get
				{
					return Property.ValueType;
				}
			}

			#endregion

			#region Overriden Methods

			/// <summary>
			/// Gets a value indicating whether resetting the property changes its value.
			/// </summary>
			/// <param name="component">An instance of a component to check for ownership for the <see cref="DynamicProperty"/> instance.</param>
			/// <returns>True if the current <see cref="DynamicProperty"/> instance has a value, i.e. <see cref="DynamicProperty.HasDefaultValue"/> is true.</returns>
			public override bool CanResetValue(object component)
			{
				return Property.HasDefaultValue;
			}

			/// <summary>
			/// Gets the current value of the property on a component.
			/// </summary>
			public override object GetValue(object component)
			{
				return (component as DynamicProperties)[Property];
			}

			/// <summary>
			/// Resets the value for the property component to the default value.
			/// </summary>
			public override void ResetValue(object component)
			{
				SetValue(component, Property.DefaultValue);
			}

			/// <summary>
			/// Sets the value of the component to a different value.
			/// </summary>
			public override void SetValue(object component, object value)
			{
				(component as DynamicProperties)[Property] = value;
			}

			/// <summary>
			/// Gets a value indicating whether the value of this property needs to be
			/// persisted.
			/// </summary>
			public override bool ShouldSerializeValue(object component)
			{
				return false;
			}

			#endregion
		}

		public abstract class PropertyWithDescriptor : PropertyWithDescriptorBase
		{
			private DynamicProperty _property;

			public PropertyWithDescriptor(string name, Type ownerType, MetadataCollection metadata)
				: base(name, ownerType, metadata)
			{
				ValidationHelper.ValidateArgument(ownerType, _IHaveDynamicPropertiesType, "ownerType");
			}

			protected abstract DynamicProperty GetProperty();

			public DynamicProperty Property
			{
				get
				{
					// Resolved on first access and cached. A subclass may set Property up front
					// instead, as RegisteredProperty does.
					if (_property == null)
						_property = GetProperty();

					return _property;
				}
				protected set
				{
					_property = value;
				}
			}

			protected override PropertyDescriptor DoGetDescriptor(object owner)
			{
				return Property.GetDescriptor();
			}

			protected override Type GetValueType(object owner)
			{
				return Property.ValueType;
			}

			protected override bool GetIsReadOnly(object owner)
			{
				return Property.IsReadOnly;
			}

			protected override bool GetValue(object owner, out object value, bool throwExceptionIfNotFound)
			{
				// The owner must implement IHaveDynamicProperties, which the constructor checks
				// for the owner type only.
				DynamicProperties dynamicProperties = (owner as IHaveDynamicProperties).DP;

				if (throwExceptionIfNotFound)
				{
					value = dynamicProperties[Property];
					return true;
				}
				else
				{
					value = dynamicProperties.GetValue(Property, true);
					// In non-throwing mode, an unset value counts as not found.
					return !IsUnsetValue(value);
				}
			}

			/// <summary>
			/// Returns an Unset Value constant.
			/// </summary>
			protected override object GetDefaultValue(object owner)
			{
				return UnsetValue;
			}

			protected override void SetValue(object owner, object value)
			{
				(owner as IHaveDynamicProperties).DP[Property] = value;
			}
		}

		/// <summary>
		/// Represents a property which returns a <see cref="Descriptor"/>.
		/// </summary>
		public class RegisteredProperty :
			PropertyWithDescriptor,
			ISerializable
		{
			public RegisteredProperty(string name, Type ownerType, MetadataCollection metadata) :
				base(name, ownerType, metadata)
			{}

			public RegisteredProperty(DynamicProperty property, MetadataCollection metadata = null) :
				this(property.Name, property.OwnerType, metadata ?? property.Metadata)
			{
				Property = property;
			}

			#region Serialization

			public void Serialize(ISerializationData data)
			{
				data.Add(Property, "Property", SerializationType.Unknown);
			}

			#endregion

			public class Activator : IObjectActivator
			{
				#region IObjectActivator

				public object CreateObject(IDeserializationData data)
				{
					return new RegisteredProperty(data.GetPropertyValue("Property") as DynamicProperty);
				}

				public bool CanFillProperties
				{
					get
					{
						return false;
					}
				}

				public void FillProperties(IDeserializationData data, object item)
				{}

				#endregion IObjectActivator Members

			}

			public class ActivatorForVersion4 : IObjectActivator
			{
				#region IObjectActivator

				public object CreateObject(IDeserializationData data)
				{
					return new RegisteredProperty(
						FromFullName(data.GetPropertyValue("Property.FullName") as string, false, true));
				}

				public bool CanFillProperties
				{
					get
					{
						return false;
					}
				}

				public void FillProperties(IDeserializationData data, object item)
				{}

				#endregion IActivatorLinker Members

			}

			public class ActivatorForVersion2 : IObjectActivator
			{
				#region IObjectActivator

				public object CreateObject(IDeserializationData data)
				{
					return new RegisteredProperty(
						FromFullName(
							(data.GetPropertyValue("Property.FullName") as string).Replace("Evbelix", "LorsaRa"),
							false,
							true));
				}

				public bool CanFillProperties
				{
					get
					{
						return false;
					}
				}

				public void FillProperties(IDeserializationData data, object item)
				{
					throw new NotSupportedException();
				}

				#endregion
			}

			protected override DynamicProperty GetProperty()
			{
				return DynamicProperty.FromName(Name, OwnerType, false, true);
			}
		}

		#endregion

		#region Enums

		public enum CloneBehaviorModes : byte
		{
			/// <summary>
			/// A clone value will be used on a value clone (e.g. in class templates).
			/// </summary>
			Clone = 0,

			/// <summary>
			/// An exactly the same value will be used on an value clone (e.g. in class templates).
			/// </summary>
			UseTheSameValue = 1,

			/// <summary>
			/// A property will be skipped on a value clone (e.g. in class templates).
			/// </summary>
			Skip = 2,

			Auto = Clone,
			CreateInstance = Clone,
			CopyReference = UseTheSameValue
		}

		#endregion

		#region Delegates

		/// <summary>
		/// Validates a value before it is written to a <see cref="DynamicProperty"/> and returns
		/// the value to be written.
		/// </summary>
		public delegate object CoerceWriteValueDelegate(DynamicProperties dynamicProperties, DynamicProperty property, object newValue, object oldValue);

		#endregion
	}
}
