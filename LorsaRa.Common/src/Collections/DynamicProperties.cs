using System.Collections.Generic;
using System;
using System.Linq;
using System.ComponentModel;
using LorsaRa.Common.XML;
using static LorsaRa.Common.XML.Reader;
using LorsaRa.Common.PropertyDefinitions;

namespace LorsaRa.Common.Collections
{
  /// <summary>
  /// Represents an object that support <see cref="XML.ISerializable"/>, <see cref="ICustomTypeDescriptor"/> and it's
  /// properties are to be stored in a separate <see cref="Dictionary{TKey,TValue}"/>.
  /// <para>Similar to <see cref="DependencyObject"/>.</para>
  /// </summary>
  /// <remarks>
  /// <para>A <see cref="DynamicProperties"/> object must be explicitly suppport when registerring a new property 
  /// <see cref="DynamicProperty.Register"/>.</para>
  /// </remarks>
  /// <seealso cref="DynamicProperty"/>
  /// <seealso cref="DynamicPropertiesFactory.Register"/>
  [Serializable]
  [TypeConverter(typeof(DynamicPropertiesTypeConverter))]
  public class DynamicProperties : Events.NotifyPropertyChange, IHaveDynamicProperties, IIndexerWritable<DynamicProperty>, ICustomTypeDescriptor, IHaveAvailableProperties, XML.ISerializable
  {
    /// <summary>
    /// Stored values keyed by property Id. The dictionary is null until a value is first stored and
    /// goes back to null when the last value is cleared. A missing key means unset, which differs
    /// from a stored null.
    /// </summary>
    private Dictionary<int, object> _propertyValues;
    /// <summary>
    /// Built on first request by GetProperties() and reset to null in clones.
    /// </summary>
    private PropertyDescriptors<IHaveDynamicProperties> _propertyDescriptors;

    [Serializable]
    internal class PropertyNameCollection : List<string>
    {
      private int _hashCode;

      internal PropertyNameCollection(int capacity) : base(capacity)
      { }

      public void AddProperty(DynamicProperty property)
      {
        // XOR of the names gives a hash that does not depend on order. Two equal names cancel each
        // other out, giving zero.
        _hashCode ^= property.Name.GetHashCode();
        this.Add(property.Name);
      }

      public override int GetHashCode()
      {
        return _hashCode;
      }
    }

    /// <summary>
    /// Transform the passed object to another object.<see cref="ChangePropertyValueFunction"/>.
    /// </summary>
    /// <param name="property"></param>
    /// <param name="value"></param>
    /// <returns></returns>
    /// <remarks>
    /// <para>If the result of this method is 'True' then <see cref="DynamicProperty.Metadata.ValueType"/> is used to convert the value.</para>
    /// <para>If the result of this method is 'False' then value is unmodified and <see cref="DynamicProperty.Metadata.ValueType"/> 
    /// is <b>NOT</b> used to convert the value.</para>
    /// </remarks>
    public delegate bool ReplaceValueDelegate(DynamicProperty property, ref object value);

    static DynamicProperties()
    {
      ObsoleteProperties = new HashSet<string>();
    }

    /// <summary>
    /// Gets or sets a property value by a property name from the current object's type.
    /// <para>If the dynamic property is not registered, CLR property with corresponding name is used.</para>
    /// </summary>
    /// <param name="propertyName"></param>
    /// <exception cref="KeyNotFoundException">If neither DynamicProperty or CLR property exists.</exception>
    /// <returns></returns>
    public object this[string propertyName]
    {
      get
      {
        // Known dynamic properties fall back to their default value, so the exception is only
        // thrown when no dynamic or CLR property has this name.
        var value = GetValue(propertyName, true);
        if (DynamicProperty.IsUnsetValue(value))
          throw new KeyNotFoundException(string.Format("Property \"{0}\" does not exist in this object.", propertyName));
        return value;
      }
      set
      {
        // A registered dynamic property takes precedence over a CLR property with the same name.
        var property = DynamicProperty.FromNameOrFullName(propertyName, GetType(), false, false);
        if (property != null)
        {
          DoSetValue(property, value, false);
          return;
        }
        var descriptor = TypeDescriptor.GetProperties(this, true)[propertyName];
        if (descriptor != null)
        {
          descriptor.SetValue(this, value);
          return;
        }
        throw new KeyNotFoundException(string.Format("Property \"{0}\" is neither registered dynamic property nor CLR property in this object.", propertyName));
      }
    }

    /// <summary>
    /// Gets or sets a property value from a property reference.
    /// </summary>
    /// <param name="property"></param>
    /// <exception cref="KeyNotFoundException">If the property value is not available.</exception>
    /// <returns></returns>
    public object this[DynamicProperty property]
    {
      get
      {
        var value = GetValue(property);
        if (DynamicProperty.IsUnsetValue(value))
          throw new KeyNotFoundException(string.Format("Property \"{0}\" does not exist in this object.", property.FullName));
        return value;
      }
      set
      {
        DoSetValue(property, value, false);
      }
    }

    /// <summary>
    /// Returns true if at least one property has been set, otherwise returns false.
    /// </summary>
    public bool HasProperties
    {
      get
      {
        // A cleared property is removed rather than stored, so this means at least one value is
        // stored locally.
        return _propertyValues != null && _propertyValues.Count > 0;
      }
    }

    /// <summary>
    /// Return all properties that have a value set.
    /// <para>It is guaranteed that returned properties are not null.</para>
    /// </summary>
    /// <returns><see cref="IEnumerable{T}"/></returns>
    public IEnumerable<DynamicProperty> Properties
    {
      get { return GetProperties(); }
    }

    public DynamicProperties DP
    {
      get { return this; }
    }

    public bool DPHasProperties
    {
      get { return HasProperties; }
    }

    /// <summary>
    /// Returns all exposed properties. Same a <see cref="Properties"/> except that <see cref="RegisteredProperty"/> is returned.
    /// </summary>
    public virtual IEnumerable<IProperty> AvailableProperties
    {
      get
      {
        // Only properties that have a stored value are listed, not every registered one.
        return Properties.Select((dp) => dp.Property);
      }
    }

    /// <summary>
    /// Contains names of properties that have been obsolete.
    /// </summary>
    public static HashSet<string> ObsoleteProperties { get; }

    /// <summary>
    /// Calling this method causes <see cref="Events.NotifyPropertyChange.PropertyChanged"/> event with property named <see cref="AvailableProperties"/> 
    /// to be raised.
    /// </summary>
    /// <remarks>
    /// <para>This method does not respect the value of <see cref="Events.NotifyPropertyChange.SuppressingPropertyChangedEvent"/> and always executes.</para>
    /// </remarks>
    public void NotifyAvailablePropertiesChanged()
    {
      OnPropertyChanged("AvailableProperties", null, null);
    }

    /// <summary>
    /// Queries whether the current object contains the spceified property by the property name and the current object's type.
    /// The properties may not be set, but registered.
    /// </summary>
    /// <param name="propertyName"></param>
    /// <returns></returns>
    public bool Contains(string propertyName)
    {
      ValidationHelper.ValidateNonNullOrEmptyArgument(propertyName, nameof(propertyName));

      // Returns early without a name lookup when nothing is stored.
      if (!HasProperties)
        return false;

      var property = DynamicProperty.FromName(propertyName, GetType(), false, false);
      if (property == null)
        return false;

      return _propertyValues.ContainsKey(property.Id);
    }

    /// <summary>
    /// Queries whether the current object contains the spceified property.
    /// The properties may not be set, but registered.
    /// </summary>
    /// <param name="propertyName"></param>
    /// <returns></returns>
    public bool Contains(DynamicProperty property)
    {
      ValidationHelper.ValidateNonNullArgument(property, nameof(property));
      if (!HasProperties)
        return false;
      return _propertyValues.ContainsKey(property.Id);
    }

    /// <summary>
    /// Directly accesses value from the properties dictionary.
    /// </summary>
    /// <param name="property"></param>
    /// <param name="value"></param>
    /// <returns>Returns 'True' if value is returned from the properties dictionary, 'False' otherwise.</returns>
    /// <remarks>
    /// <para>This function directly gets value from the properties dictionary. The return value should not be modified as it can
    /// affect the object's current state.</para>
    /// </remarks>
    public bool GetValueFast(DynamicProperty property, out object value)
    {
      if (_propertyValues == null)
      {
        value = null;
        return false;
      }

      return _propertyValues.TryGetValue(property.Id, out value);
    }

    /// <summary>
    /// Returns property value by a property name from the current object's type.
    /// </summary>
    /// <param name="propertyName"></param>
    /// <returns></returns>
    public object GetValue(string propertyName, bool useDefaultValue = true)
    {
      DynamicProperty dp;
      // For a known property with nothing stored, this yields DefaultValue when useDefaultValue is
      // true and otherwise the UnsetValue marker. CLR property values are returned unchanged.
      object value = GetValue(propertyName, false, out dp);
      if (dp != null && DynamicProperty.IsUnsetValue(value))
      {
        if (useDefaultValue)
          value = dp.DefaultValue;
      }
      return value;
    }

    /// <summary>
    /// Returns property value by the propertu reference.
    /// </summary>
    /// <param name="property"></param>
    /// <param name="useDefaultValue">
    /// If true the method returns DefaultValue in case that the property value has not been set. If false returns DynamicProperty.UnsetValue.
    /// </param>
    /// <returns></returns>
    public object GetValue(DynamicProperty property, bool useDefaultValue = true)
    {
      // A stored null is returned as null; the default value is used only when nothing is stored.
      object value = null;
      if (_propertyValues != null && _propertyValues.TryGetValue(property.Id, out value))
        return value;

      if (!useDefaultValue)
        return DynamicProperty.UnsetValue;

      return property.DefaultValue;
    }

    /// <summary>
    /// Sets property value by the propertu reference.
    /// </summary>
    /// <param name="property"></param>
    /// <param name="value"></param>
    /// <returns>True if the property value is successfully set, false otherwise.</returns>
    /// <remarks>
    /// <para>If value is equal to current value the <see cref="Events.NotifyPropertyChange.PropertyChanged"/> will
    /// not fire.</para>
    /// </remarks>
    /// <exception cref="ArgumentException">The writable state of a property is read-only.</exception>
    public bool SetValue(DynamicProperty property, object value)
    {
      return DoSetValue(property, value, false);
    }

    /// <summary>
    /// Directly sets value to the properties dictionary.
    /// </summary>
    /// <param name="property"></param>
    /// <param name="value"></param>
    /// <remarks>
    /// <para>This method bypasses <see cref="SetValue"/>, 'Coerce' method, <see cref="Events.NotifyPropertyChange.PropertyChanged"/>.</para>
    /// </remarks>
    public void SetValueFast(DynamicProperty property, object value)
    {
      if (_propertyValues == null)
        _propertyValues = new Dictionary<int, object>();
      // Sub-change registration moves from the old stored value to the new one, so only the
      // current value passes events up to this object.
      if (property.RegisterSubChanges)
      {
        object oldValue;
        if (_propertyValues.TryGetValue(property.Id, out oldValue))
          RegisterSubChange(false, oldValue, property);
        RegisterSubChange(true, value, property);
      }
      _propertyValues[property.Id] = value;
    }

    /// <summary>
    /// Clears the property speciffied by the property's name and current object's type.
    /// The read-only properties cannot be cleared.
    /// </summary>
    /// <param name="propertyName"></param>
    /// <returns>True if the property value is successfully cleared, false otherwise.</returns>
    /// <remarks>
    /// <para>If the property has not been set the <see cref="Events.NotifyPropertyChange.PropertyChanged"/> will
    /// not be raised.</para>
    /// </remarks>
    /// <exception cref="ArgumentException">The writable state of a property is read-only.</exception>
    public bool ClearValue(string propertyName)
    {
      var dp = DynamicProperty.FromNameOrFullName(propertyName, GetType(), false, false);
      bool cleared = false;
      if (dp != null)
        cleared = ClearValue(dp);
      return cleared;
    }

    /// <summary>
    /// Clears the property speciffied by the propertu reference.
    /// The read-only properties cannot be cleared.
    /// </summary>
    /// <param name="property"></param>
    /// <returns>True if the property value is successfully cleared, false otherwise.</returns>
    /// <exception cref="ArgumentException">The writable state of a property is read-only.</exception>
    public bool ClearValue(DynamicProperty property)
    {
      return DoSetValue(property, DynamicProperty.UnsetValue, false);
    }

    /// <summary>
    /// Directly clears specified property from the properties dictionary.
    /// </summary>
    /// <param name="property"></param>
    /// <returns></returns>
    /// <remarks>
    /// <para>This method bypasses <see cref="ClearValue"/>, CoerceWriteValueFunction, <see cref="Events.NotifyPropertyChange.PropertyChanged"/> functionalities.</para>
    /// </remarks>
    public bool ClearValueFast(DynamicProperty property)
    {
      if (_propertyValues == null)
        return false;

      object oldValue;
      // Unregisters from the old value before removing it, so a removed value no longer raises
      // events on this object.
      if (property.RegisterSubChanges && _propertyValues.TryGetValue(property.Id, out oldValue))
        RegisterSubChange(false, oldValue, property);
      return _propertyValues.Remove(property.Id);
    }

    /// <summary>
    /// Copy all locally set properties to <paramref name="target"/> object.
    /// </summary>
    /// <param name="target">Target dynamic properties object.</param>
    /// <param name="clone">Specifies that properties should be cloned.</param>
    /// <param name="propertyFilter">Filter function for selecting properties.</param>
    /// <remarks>
    /// <para>This method respects the <see cref="ClearValue(DynamicProperty)"/> and <see cref="SetValue(DynamicProperty, object)"/>.</para>
    /// </remarks>
    public void CopyTo(DynamicProperties target, bool clone = false, Predicate<DynamicProperty> propertyFilter = null)
    {
      ValidationHelper.ValidateNonNullArgument(target, nameof(target));
      if (!HasProperties)
        return;

      object value;
      foreach (DynamicProperty p in GetProperties(propertyFilter))
      {
        value = GetValue(p);
        if (clone && p.CloneBehavior == DynamicProperty.CloneBehaviorModes.Auto)
        {
          // Null values, value types and enums pass even when CloneValue reports false. Any other
          // value that cannot be cloned throws. When clone is false, or the mode is not Auto, the
          // same instance is assigned.
          if (value != null && !p.CloneValue(ref value, null) && !(value is ValueType) && !(value is Enum))
            throw new InvalidOperationException(string.Format("Cant clone property : {0}. Try set CloneValueFunction metadata.", p.Name));
        }
        // Assignment goes through the indexer, so on the target a read-only property throws, and
        // conversion, coercion and change events all apply.
        target[p] = value;
      }
    }

    /// <summary>
    /// Serializes all properties.
    /// </summary>
    public virtual void Serialize(ISerializationData data)
    {
      if (HasProperties)
      {
        // Only ids that still resolve and are marked SerializeValue are written. Each value is
        // saved under its property Name, and the list of names tells the activator which values to
        // read back.
        var props = new PropertyNameCollection(_propertyValues.Count);
        foreach (var entry in _propertyValues)
        {
          var property = DynamicProperty.FromId(entry.Key, false);
          if (property != null && property.SerializeValue)
          {
            data.Add(entry.Value, property.Name);
            props.AddProperty(property);
          }
        }
        data.AddArray(props, "_propertyNames", true, SerializationType.ReferenceType);
      }
    }

    protected override void OnSubChanged(object sender, EventArgs e, object data)
    {
      // When this class registers a sub-change, data holds the DynamicProperty, which lets the
      // event be reported under that property's name.
      if (data is DynamicProperty)
        OnSubChanged(data as DynamicProperty, sender, e);
      else
        base.OnSubChanged(sender, e, data);
    }

    internal protected void OnPropertyChanged(DynamicProperty property, object newValue, object oldValue)
    {
      // While notifications are suppressed, no handler is called, including the property's own.
      if (SuppressingChangeNotifications)
        return;

      // Handlers on the property run first, then the object's PropertyChanged event, then the
      // virtual hook for derived classes.
      var args = new PropertyChangedEventArgs(this, property, newValue, oldValue);
      property.OnPropertyChanged(this, args);
      OnPropertyChanged(args);
      DoOnPropertyChanged(property, newValue, oldValue);
    }

    protected virtual void DoOnPropertyChanged(DynamicProperty property, object newValue, object oldValue)
    {
    }

    // Fires PropertyChanged event with SubPropertyChangedEventArgs
    internal protected virtual void OnSubChanged(DynamicProperty property, object sender, EventArgs e)
    {
      if (SuppressingChangeNotifications)
        return;

      var args = new SubPropertyChangedEventArgs(this, property, sender, e);
      property.OnPropertyChanged(this, args);
      OnPropertyChanged(args);
    }

    protected static PropertyDescriptor Find(IHaveDynamicProperties item, string name, bool ignoreCase)
    {
      PropertyDescriptor pd = null;
      DynamicProperty dp = DynamicProperty.FromNameOrFullName(name, item.GetType(), ignoreCase, false);
      if (dp != null)
        pd = dp.GetDescriptor();
      return pd;
    }

    #region ICustomTypeDescriptor

    AttributeCollection ICustomTypeDescriptor.GetAttributes()
    {
      return TypeDescriptor.GetAttributes(GetType());
    }

    string ICustomTypeDescriptor.GetClassName()
    {
      return TypeDescriptor.GetClassName(GetType());
    }

    string ICustomTypeDescriptor.GetComponentName()
    {
      return null;
    }

    TypeConverter ICustomTypeDescriptor.GetConverter()
    {
      return TypeDescriptor.GetConverter(GetType());
    }

    EventDescriptor ICustomTypeDescriptor.GetDefaultEvent()
    {
      return TypeDescriptor.GetDefaultEvent(GetType());
    }

    PropertyDescriptor ICustomTypeDescriptor.GetDefaultProperty()
    {
      return TypeDescriptor.GetDefaultProperty(GetType());
    }

    object ICustomTypeDescriptor.GetEditor(Type editorBaseType)
    {
      return TypeDescriptor.GetEditor(GetType(), editorBaseType);
    }

    EventDescriptorCollection ICustomTypeDescriptor.GetEvents(Attribute[] attributes)
    {
      return TypeDescriptor.GetEvents(GetType(), attributes);
    }

    EventDescriptorCollection ICustomTypeDescriptor.GetEvents()
    {
      return ((ICustomTypeDescriptor)this).GetEvents(null);
    }

    PropertyDescriptorCollection ICustomTypeDescriptor.GetProperties(Attribute[] attributes)
    {
      if (attributes != null && attributes.Length != 0)
      {
        // A collection filtered by attributes is built on every call and not cached, unlike the
        // unfiltered one.
        return new PropertyDescriptors<DynamicProperties>(this, Find, attributes);
      }
      else
        return ((ICustomTypeDescriptor)this).GetProperties();
    }

    PropertyDescriptorCollection ICustomTypeDescriptor.GetProperties()
    {
      if (_propertyDescriptors == null)
      {
        _propertyDescriptors = new PropertyDescriptors<IHaveDynamicProperties>(this, Find);
      }
      return _propertyDescriptors;
    }

    object ICustomTypeDescriptor.GetPropertyOwner(PropertyDescriptor pd)
    {
      return this;
    }

    #endregion

    /// <summary>
    /// For debugging - reccessive dynamic properties.
    /// </summary>
    protected Dictionary<string, object> DebugPropertyValues
    {
      get
      {
        var values = new Dictionary<string, object>();
        if (_propertyValues != null)
        {
          foreach (var entry in _propertyValues)
            values[DynamicProperty.FromId(entry.Key, true).Name] = entry.Value;
        }
        return values;
      }
    }

    protected IEnumerable<DynamicProperty> GetProperties(Predicate<DynamicProperty> propertyFilter = null)
    {
      if (!HasProperties)
        yield break;

      foreach (var entry in _propertyValues)
      {
        // Stored ids that no longer resolve to a property are skipped without error.
        DynamicProperty dp = DynamicProperty.FromId(entry.Key, false);
        if (dp == null)
          continue;
        if (propertyFilter == null || propertyFilter(dp))
          yield return dp;
      }
    }

    protected DynamicProperty GetProperty(string propertyName)
    {
      return DynamicProperty.FromNameOrFullName(propertyName, GetType(), false, false);
    }

    protected override object DoClone(object context)
    {
      DynamicProperties clone = base.DoClone(context) as DynamicProperties;
      if (HasProperties)
      {
        clone._propertyValues = new Dictionary<int, object>(_propertyValues.Count);
        clone._propertyDescriptors = null;
        object value;
        foreach (var entry in _propertyValues)
        {
          var cid = entry.Key;
          var member = DynamicProperty.FromId(cid, false);
          if (member == null || member.CloneBehavior == DynamicProperty.CloneBehaviorModes.Skip)
            continue;
          value = entry.Value;
          // Null, strings, value types and enums are shared with the clone as they are. Other
          // values are cloned only in Auto mode; in other modes the clone stores the same
          // instance.
          if (value == null || value is string || value is ValueType || value is Enum)
            clone._propertyValues[cid] = value;
          else
          {
            if (member.CloneBehavior == DynamicProperty.CloneBehaviorModes.Auto && !member.CloneValue(ref value, context))
              throw new InvalidOperationException(string.Format("Cant clone property : {0}. Try set CloneValueFunction metadata.", member.Name));

            clone._propertyValues[cid] = value;

            // The clone registers for events from its own copy of the value, not from the
            // original's.
            if (member.RegisterSubChanges && value is INotifyPropertyChanged)
              clone.RegisterSubChanged(true, value as INotifyPropertyChanged, member);
          }
        }
      }
      else
      {
        // Reset so the clone does not share the source's dictionary or descriptor cache.
        clone._propertyValues = null;
        clone._propertyDescriptors = null;
      }

      return clone;
    }

    private object GetValue(string propertyName, bool useDefaultValue, out DynamicProperty property)
    {
      // Local clr or attached dynamic properties
      property = DynamicProperty.FromNameOrFullName(propertyName, GetType(), false, false);
      if (property != null)
      {
        return GetValue(property, useDefaultValue);
      }
      else
      {
        // Local clr properties
        var descriptor = TypeDescriptor.GetProperties(this, true)[propertyName];
        if (descriptor != null)
        {
          return descriptor.GetValue(this);
        }
      }
      return DynamicProperty.UnsetValue;
    }

    private bool DoSetValue(DynamicProperty property, object value, bool skipGetValue)
    {
      // Passing UnsetValue as the value means the property is cleared.
      bool clear = DynamicProperty.IsUnsetValue(value);
      if (property.IsReadOnly)
        throw new ArgumentException(string.Format(clear ? "Read only property \"{0}\" cannot be cleared." : "Value cannot be set to read only property \"{0}\".", property.FullName), nameof(property));
      // The value is converted before coercion, so CoerceWriteValue always receives a value of the
      // property's type.
      if (!clear)
        value = property.ConvertValue(value);

      // If property has not been set, current value is the property's default value.
      var oldValue = GetValue(property, false);
      bool valueExists = !DynamicProperty.IsUnsetValue(oldValue);
      object current;
      if (skipGetValue)
        current = value;
      else
        current = valueExists ? oldValue : property.DefaultValue;
      if (property.CoerceWriteValue != null)
      {
        value = property.ConvertValue(property.CoerceWriteValue(this, property, value, current));
        // Coercion can turn a set into a clear by returning UnsetValue.
        clear = DynamicProperty.IsUnsetValue(value);
      }
      var origCurrent = current;
      bool applied = !clear;
      // Nothing is stored, so the clear does nothing and returns false.
      if (clear && _propertyValues == null)
      {
        // If in this scenario nothing to clear return ...
        return applied;
      }

      // An event is raised when ValueEquals finds a difference from the effective current value,
      // which is the default when nothing is stored. Storing, however, depends on object.Equals
      // against the stored value. For example, with a default of 5 and nothing stored, setting 5
      // stores it but raises no event.
      bool changed = !property.ValueEquals(value, current);
      if (!object.Equals(oldValue, value))
      {
        // avoid generating PropertyChanged event if the new value is equivalent to '=='
        if (valueExists && property.RegisterSubChanges)
          RegisterSubChange(false, oldValue, property);
        if (clear)
        {
          if (_propertyValues != null)
          {
            applied = _propertyValues.Remove(property.Id);
            // The dictionary is dropped once it is empty, which keeps HasProperties accurate.
            if (applied && _propertyValues.Count == 0)
              _propertyValues = null;
          }
        }
        else
        {
          // store locally value even if it is equal to defalut value
          SetValueFast(property, value);
        }
        if (changed)
        {
          OnPropertyChanged(property, value, origCurrent);
        }
      }

      return applied;
    }

    /// <summary>
    /// Parent in a hierarchy of properties objects; none here.
    /// </summary>
    protected virtual DynamicProperties GetParent() { return null; }

    protected virtual IEnumerable<DynamicProperties> GetChildren() { return null; }

    /// <summary>
    /// Registers again the sub-change handlers of the stored values, e.g. after loading.
    /// </summary>
    public virtual void RegisterEventHandlers()
    {
      if (_propertyValues == null)
        return;
      foreach (var entry in _propertyValues)
      {
        var property = DynamicProperty.FromId(entry.Key, false);
        if (property != null && property.RegisterSubChanges)
          RegisterSubChange(true, entry.Value, property);
      }
    }

    /// <summary>
    /// <see cref="IObjectActivator"/> class that support deserialization of <see cref="DynamicProperties"/>
    /// using class <see cref="DynamicProperties"/>.
    /// </summary>
    public class Activator : IObjectActivator
    {
      public bool CanFillProperties => true;

      public virtual object CreateObject(IDeserializationData data)
      {
        return new DynamicProperties();
      }

      public virtual void FillProperties(IDeserializationData data, object item)
      {
        // With no "_propertyNames" entry the object is left with no stored values.
        string[] propertyNames = data.GetPropertyValue("_propertyNames") as string[];
        if (propertyNames != null)
        {
          var props = item as DynamicProperties;
          props._propertyValues = new Dictionary<int, object>(propertyNames.Length);
          Type type = item.GetType();
          foreach (var pn in propertyNames)
          {
            try
            {
              // First try CLR or MEMBER property
              DynamicProperty property = DynamicProperty.FromName(pn, type, false, false);
              object value = DynamicProperty.UnsetValue;
              if (property == null)
              {
                // Then try attached DP
                int pLen = pn.IndexOf("@");
                if (pLen < 0)
                {
                  // Obsolete names are skipped quietly. Any other unknown name throws, and the
                  // exception is caught below.
                  if (DynamicProperties.ObsoleteProperties.Contains(pn))
                    continue;
                  else
                  {
                    if (!data.GetPropertyValue(pn, out value))
                      value = DynamicProperty.UnsetValue;
                    throw new DynamicPropertydeserializationException(props, pn, value);
                  }
                }
                string propName = pn.Substring(0, pLen);
                string provider = pn.Substring(pLen + 1, pn.Length - pLen - 1);
                property = DynamicProperty.FromName(propName, type, false, false);
                property = property.ForContext(provider);
              }
              if (!data.GetPropertyValue(pn, out value))
              {
                // null or unset
                if (property.ValueType.IsClass && property.SerializeValue)
                  value = null;
                else
                  value = DynamicProperty.UnsetValue;
              }
              // if value read from file is different than the default one
              if (!DynamicProperty.IsUnsetValue(value))
              {
                props._propertyValues[property.Id] = value;
                if (value is INotifyPropertyChanged && property.RegisterSubChanges)
                  props.RegisterSubChange(true, value, property);
              }
            }
            catch (Exception ex)
            {
              // A failure on one property is recorded and loading moves on to the next name.
              data.Reader.Exceptions.Add(ex);
              ApplicationLog.Instance.AddException(ex);
            }
          }
        }
      }
    }

    /// <summary>
    /// Argument for <see cref="DynamicProperties.PropertyChanged"/> event.
    /// </summary>
    public class PropertyChangedEventArgs : LorsaRa.Common.Events.PropertyChangedEventArgs
    {
      private DynamicProperty _property;
      /// <summary>
      /// The event name comes from GetName for this parent, so one property can be reported under a
      /// different name for a different owner.
      /// </summary>
      public PropertyChangedEventArgs(DynamicProperties parent, DynamicProperty property, object newValue, object oldValue)
        : base(property.GetName(parent), newValue, oldValue)
      {
        _property = property;
      }

      /// <summary>
      /// Raises event using dynamic property - <see cref="DynamicProperty.PropertyChanged"/>.
      /// </summary>
      public DynamicProperty Property { get { return _property; } }
    }

    /// <summary>
    /// Argument for <see cref="DynamicProperties.PropertyChanged"/> event.
    /// </summary>
    public class SubPropertyChangedEventArgs : LorsaRa.Common.Events.SubPropertyChangedEventArgs
    {
      private DynamicProperty _property;
      public SubPropertyChangedEventArgs(DynamicProperties parent, DynamicProperty property, object sender, EventArgs arguments)
        : base(property.GetName(parent), sender, arguments)
      {
        _property = property;
      }

      /// <summary>
      /// Raises event using dynamic property - <see cref="DynamicProperty.PropertyChanged"/>.
      /// </summary>
      public DynamicProperty Property { get { return _property; } }
    }
  }
}
