/*
 * Builds, from the TypeDescriptor properties of T, a collection of ItemProperty descriptors, and
 * turns each item's PropertyChanged and ValueSet into the collection's ListChanged and ItemChanged
 * events. An ItemProperty may wrap an underlying PropertyDescriptor, and its name, type and
 * read-only state can each be overridden. Reads and writes pass through the ValueGetting and
 * ValueSetting hooks and then ConvertValue. ItemPropertyValueEventArgs carries the item and a
 * replaceable value between those hooks.
 */
using LorsaRa.Common;
using LorsaRa.Common.XML;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;

namespace LorsaRa.Common.Collections
{
    /// <summary>
    /// Collection of <see cref="ItemProperty{T}"/> that enroll item type.
    /// </summary>
    public class ItemProperties<T> : System.Collections.ObjectModel.Collection<ItemProperty<T>>
	{
		/// <summary>
		/// The backing store is a List, which lets GetItemProperties cast Items to List and call
		/// ToArray; Init then fills the collection with one descriptor per property of T.
		/// </summary>
		public ItemProperties()
            : base(new List<ItemProperty<T>>())
		{ Init(); }

		public event ListChangedEventHandler ListChanged;
		protected virtual void OnListChanged(ListChangedType change, ItemProperty<T> item)
		{
			if (ListChanged != null)
				ListChanged(this, new ListChangedEventArgs(change, item));
		}
		protected virtual void OnListReset()
		{
			if (ListChanged != null)
				ListChanged(this, new ListChangedEventArgs(ListChangedType.Reset, -1));
		}
		protected virtual void OnListChanged(object sender, PropertyChangedEventArgs e)
		{
			OnListChanged(ListChangedType.PropertyDescriptorChanged, sender as ItemProperty<T>);
		}

		public event EventHandler<ItemPropertyValueEventArgs<T>> ItemChanged;
		protected virtual void OnItemValueSet(object sender, ItemPropertyValueEventArgs<T> e)
		{
			if (ItemChanged != null)
				ItemChanged(sender, e);
		}

		/// <summary>
		/// Linear search with ordinal string equality that returns the first descriptor whose Name
		/// matches, or null if none does.
		/// </summary>
		public ItemProperty<T> this[string name]
		{
			get
			{
				foreach (var item in this)
					if (item.Name == name)
						return item;
				return null;
			}
		}

        public virtual void Init()
        {
            // Detaching the ListChanged subscribers stops Clear and the Add calls from raising a
            // Reset and one event per descriptor; after they are restored, exactly one Reset is
            // raised.
            var changed = ListChanged;
            ListChanged = null;
            Clear();
            foreach (PropertyDescriptor prop in TypeDescriptor.GetProperties(typeof(T)))
                Add(new ItemProperty<T>(prop));
            ListChanged = changed;
            OnListReset();
        }

        public PropertyDescriptorCollection GetItemProperties(PropertyDescriptor[] listAccessors)
		{
			var props = (this.Items as List<ItemProperty<T>>).ToArray();
            return new PropertyDescriptorCollection(props);
		}
		
		public string GetListName(PropertyDescriptor[] listAccessors)
		{
			// For a T named Order this returns "OrderList".
			return typeof(T).Name + "List";
		}

		#region IList Members
		protected override void InsertItem(int index, ItemProperty<T> item)
		{
			if (item == null)
				throw new ArgumentNullException("item");

            // The collection subscribes to the item before storing it, so the item's later
            // property changes and value sets reach ListChanged and ItemChanged.
            SetupItem(item, true);
            base.InsertItem(index, item);
			OnListChanged(ListChangedType.PropertyDescriptorAdded, item);
		}
		
		protected override void SetItem(int index, ItemProperty<T> item)
		{
			if (item == null)
				throw new ArgumentNullException("item");
			
			var old = this[index];
			// The check is by reference: assigning the same instance again raises no event and
			// leaves the subscriptions as they are.
			if (old == item)	return;

            // The outgoing item is unsubscribed so its later changes no longer raise events on
            // this collection.
            SetupItem(old, false);
            SetupItem(item, true);
            base.SetItem(index, item);
			OnListChanged(ListChangedType.PropertyDescriptorChanged, item);
		}
		
		protected override void RemoveItem(int index)
		{
			var item = this[index];
			item.PropertyChanged -= OnListChanged;
			item.ValueSet -= OnItemValueSet;
			base.RemoveItem(index);
			OnListChanged(ListChangedType.PropertyDescriptorDeleted, item);
		}

		protected override void ClearItems()
		{
			// Every item is unsubscribed before the list is emptied, as RemoveItem does for a
			// single item.
			foreach (var item in this)
			{
				item.PropertyChanged -= OnListChanged;
				item.ValueSet -= OnItemValueSet;
			}

			base.ClearItems();
			OnListReset();
		}

		#endregion

		private void SetupItem(ItemProperty<T> item, bool prepare)
		{
			if (prepare)
			{
				item.PropertyChanged += OnListChanged;
				item.ValueSet += OnItemValueSet;
			}
			else
			{
				item.PropertyChanged -= OnListChanged;
				item.ValueSet -= OnItemValueSet;
			}
		}
	}

    /// <summary>
    /// Item property
    /// </summary>
	public class ItemProperty<T> : PropertyDescriptor, ICloneable, INotifyPropertyChanged
	{
		public ItemProperty(string name, Type type, bool readOnly)
			: base(name, null)
		{
			// The CurrentName setter throws on a null or empty name. With no wrapped property, the
			// type and read-only values given here are the ones PropertyType and IsReadOnly
			// report.
			CurrentName = name;
			CurrentType = type;
			CurrentReadOnly = readOnly; 
		}

		/// <summary>
		/// UseCurrentType and UseCurrentReadOnly start false, so type and read-only state come from
		/// the wrapped descriptor until those flags are set.
		/// </summary>
		public ItemProperty(PropertyDescriptor property)
			: base(property)
		{
            if (property == null)
                throw new ArgumentNullException("property");

            CurrentName = property.Name;
			CurrentType = property.PropertyType;
			CurrentProperty = property;
		}

		public event EventHandler<ItemPropertyValueEventArgs<T>> ValueGetting;
		/// <summary>
		/// Every handler receives the same args object, so a handler sees the Value left by the
		/// handlers before it, and the last Value written is passed back through the ref parameter.
		/// </summary>
		protected virtual void OnValueGetting(T item, ref object value)
		{
			if (ValueGetting != null)
			{
				var data = new ItemPropertyValueEventArgs<T>(item, value);
				ValueGetting(this, data);
				value = data.Value;
			}
		}

		public event EventHandler<ItemPropertyValueEventArgs<T>> ValueSetting;
		protected virtual void OnValueSetting(T item, ref object value)
		{
			if (ValueSetting != null)
			{
				var data = new ItemPropertyValueEventArgs<T>(item, value);
				ValueSetting(this, data);
				value = data.Value;
			}
		}

		public event EventHandler<ItemPropertyValueEventArgs<T>> ValueSet;
		protected virtual void OnValueSet(T item, object value)
		{
			// With EnableValueSetEvent false, ValueSet handlers, including the collection's
			// ItemChanged forwarding, are skipped.
			if (EnableValueSetEvent && ValueSet != null)
			{
				var data = new ItemPropertyValueEventArgs<T>(item, value);
				ValueSet(this, data);
			}
		}

		public event PropertyChangedEventHandler PropertyChanged;
		protected virtual void OnPropertyChanged(string propertyName)
		{
			if (PropertyChanged != null)
				PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
		}
		#region Current
		private string _currentName;
		public string CurrentName
		{
			get { return _currentName; }
			set
			{
				if (string.IsNullOrEmpty(value))
					throw new ArgumentNullException("CurrentName");

				if (_currentName == value) return;
				_currentName = value;
				this.OnPropertyChanged("CurrentName");
			}
		}

		private Type _currentType;
		public Type CurrentType
		{
			get { return _currentType; }
			set
			{
				if (value == null)
					throw new ArgumentNullException("CurrentType");

				if (_currentType == value) return;
				// The event depends on the effective PropertyType, not on the field. For example,
				// with a wrapped property and UseCurrentType false, changing CurrentType stores
				// the new type but raises nothing.
				var oldType = this.PropertyType;
				_currentType = value;
				if (oldType != this.PropertyType)
					this.OnPropertyChanged("CurrentType");
			}
		}

		private bool _currentReadOnly;
		public bool CurrentReadOnly
		{
			get { return _currentReadOnly; }
			set
			{
				if (_currentReadOnly == value) return;
				// As with CurrentType, the event is raised only when the effective IsReadOnly
				// result changes.
				var oldReadOnly = this.IsReadOnly;
				_currentReadOnly = value;
				if (oldReadOnly != this.IsReadOnly)
					this.OnPropertyChanged("CurrentReadOnly");
			}
		}
		#endregion

		private bool _useCurrentType;
		public bool UseCurrentType
		{
			get { return _useCurrentType; }
			set
			{
				if (_useCurrentType == value) return;
				var oldType = this.PropertyType;
				_useCurrentType = value;
				if (oldType != this.PropertyType)
					this.OnPropertyChanged("UseCurrentType");
			}
		}

		private bool _useCurrentReadOnly;
		public bool UseCurrentReadOnly
		{
			get { return _useCurrentReadOnly; }
			set
			{
				if (_useCurrentReadOnly == value) return;
				var oldReadOnly = this.IsReadOnly;
				_useCurrentReadOnly = value;
				if (oldReadOnly != this.IsReadOnly)
					this.OnPropertyChanged("UseCurrentReadOnly");
			}
		}

		private PropertyDescriptor _currentProperty;
		public PropertyDescriptor CurrentProperty
		{
			get { return _currentProperty; }
			set
			{
				if (_currentProperty == value) return;
				_currentProperty = value;
				this.OnPropertyChanged("CurrentProperty");
			}
		}

		private bool _enableValueSetEvent = true;
		public bool EnableValueSetEvent
		{
			get { return _enableValueSetEvent; }
			set { _enableValueSetEvent = value; }
		}
		#region PropertyDescriptor
		/// <summary>
		/// Name follows CurrentName, so renaming through CurrentName changes the name the
		/// descriptor reports.
		/// </summary>
		public override string Name
		{
			get { return this.CurrentName; }
		}

		public override string DisplayName
		{
			get
			{
				return Name;
			}
		}

		public override bool CanResetValue(object component)
		{
			return (CurrentProperty != null) && CurrentProperty.CanResetValue(component);
		}

		public override Type ComponentType
		{
			get { return typeof(T); }
		}

		/// <summary>
		/// Without a wrapped property the value starts as null and only ValueGetting handlers can
		/// supply one. Whatever they return is then converted to the effective PropertyType.
		/// </summary>
		public override object GetValue(object component)
		{
			object value = null;
			if (CurrentProperty != null)
				value = CurrentProperty.GetValue(component);
			T t = (T)component;
			OnValueGetting(t, ref value);
			ConvertValue(ref value, true);
			return value;
		}

		/// <summary>
		/// ValueSetting handlers may replace the value first. It is converted to the wrapped
		/// property's own type only when a wrapped property exists, and ValueSet receives the
		/// converted value. Without a wrapped property, the value reaches only the events.
		/// </summary>
		public override void SetValue(object component, object value)
		{
			T t = (T)component;
			OnValueSetting(t, ref value);
			if (CurrentProperty != null)
			{
				ConvertValue(ref value, false);
				CurrentProperty.SetValue(component, value);
			}
			OnValueSet(t, value);
		}

		public override bool IsReadOnly
		{
			get
			{
				// UseCurrentReadOnly set to true, or no wrapped property, makes CurrentReadOnly
				// decide; otherwise the wrapped descriptor does.
				if ((CurrentProperty != null) && !UseCurrentReadOnly)
					return CurrentProperty.IsReadOnly;
				return CurrentReadOnly;
			}
		}

		public override Type PropertyType
		{
			get
			{
				if ((CurrentProperty != null) && !UseCurrentType)
					return CurrentProperty.PropertyType;
				return CurrentType;
			}
		}

		public override void ResetValue(object component)
		{
			if (CurrentProperty != null)
				CurrentProperty.ResetValue(component);
		}

		public override bool ShouldSerializeValue(object component)
		{
			return (CurrentProperty != null) && CurrentProperty.ShouldSerializeValue(component);
		}

		#endregion

		#region ICloneable
		/// <summary>
		/// MemberwiseClone shares CurrentProperty and keeps the ValueSet and PropertyChanged
		/// subscribers; only the ValueGetting and ValueSetting handler lists are cleared.
		/// </summary>
		public object Clone()
		{
			var clone = this.MemberwiseClone() as ItemProperty<T>;
            clone.ValueGetting = null;
            clone.ValueSetting = null;
            return clone;
		} 
		#endregion

		/// <summary>
		/// toCurrent true converts a value read from the component into the effective PropertyType.
		/// toCurrent false converts a value about to be written into the wrapped property's type.
		/// The steps are: return if the value is assignable; else try the target type's converter
		/// with ConvertFrom; else try the source type's converter with ConvertTo; else throw
		/// InvalidCastException. For example, "42" written to an int property is turned into 42 by
		/// the int converter.
		/// </summary>
		protected virtual void ConvertValue(ref object value, bool toCurrent)
		{
			// When writing with no wrapped property there is no target type, so the value is left
			// unchanged.
			if ((CurrentProperty == null) && !toCurrent) return;
			var toType = toCurrent ? this.PropertyType : CurrentProperty.PropertyType;

			Type fromType = null;
			if (value == null)
			{
				// A null value is left as it is for reference and nullable types. For other value
				// types it goes on to the converters with a null fromType.
				if (!toType.IsValueType || (Nullable.GetUnderlyingType(toType) != null)) return; //null to value type is invalid; null to reference type is valid
			}
			else fromType = value.GetType();

			// This also covers fromType == toType and toType == object; a null fromType is not assignable.
			if (toType.IsAssignableFrom(fromType)) return;
			bool convert = false;

			var converter = TypeDescriptor.GetConverter(toType);
			if ((converter != null) && converter.CanConvertFrom(fromType))
			{
				value = converter.ConvertFrom(value);
				convert = true;
			}
			if (convert) return;

			// A null value has no source type, so the second converter step is skipped and the
			// cast exception follows.
			converter = (fromType != null) ? TypeDescriptor.GetConverter(fromType) : null;
			if ((converter != null) && converter.CanConvertTo(toType))
			{
				value = converter.ConvertTo(value, toType);
				convert = true;
			}

			if (!convert)
				throw new InvalidCastException();
		}
	}

	public class ItemPropertyValueEventArgs<T> : EventArgs
	{
		public ItemPropertyValueEventArgs(T item, object value)
		{
			this._item = item;
			this._value = value;
		}

		T _item;
		public T Item
		{
			get { return _item; }
		}

		/// <summary>
		/// The setter lets ValueGetting and ValueSetting handlers replace the value; OnValueGetting
		/// and OnValueSetting read it back after the handlers run.
		/// </summary>
		object _value;
		/// <summary>
		/// Value
		/// </summary>
		/// <remarks>Expected value is setted in events.</remarks>
		public object Value
		{
			get { return _value; }
			set { _value = value; }
		}
	}
}
