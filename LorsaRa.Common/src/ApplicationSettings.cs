/*
 * Keeps application-wide settings as groups (Item), each a DynamicProperties bag identified by a
 * group id, in two parallel lists: current values and default values. Groups are added with
 * AddGroup and then properties are added to a group. Reads search the groups in order and fall
 * back to the property's own DefaultValue when no group holds it. An editor works on clones from
 * GetDataForEditor and writes them back with SetDataFromEditor, which raises PropertyChanged. On
 * reading, the nested Activator returns the shared Instance and pushes each stored value through
 * SetValue, so a group must already be registered for its value to be restored.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LorsaRa.Common.Collections;
using LorsaRa.Common.XML;

namespace LorsaRa.Common
{
    public class ApplicationSettings : System.ComponentModel.INotifyPropertyChanged, ISerializable
    {
		/// <summary>
		/// Restores into the singleton instead of building a new object.
		/// </summary>
		public class Activator : IObjectActivator
		{
			public bool CanFillProperties => true;

			public object CreateObject(IDeserializationData data)
			{
				return ApplicationSettings.Instance;
			}

			public void FillProperties(IDeserializationData data, object item)
			{
				foreach (Item i in data.GetPropertyValue("Values", (Item[])null))
				{
					foreach (DynamicProperty property in i.Properties)
					{
						try
						{
							// SetValue throws for a property that belongs to no registered group
							// or whose value fails conversion; such values are skipped silently
							// here.
							ApplicationSettings.Instance.SetValue(property, i[property]);
						}
						catch
						{
						}
					}
				}
			}
		}

		[System.Diagnostics.DebuggerDisplay("{Id} - {ItemName}")]
		public class Item : DynamicProperties
		{
			public class Activator : DynamicProperties.Activator
			{
				public override object CreateObject(IDeserializationData data)
				{
					// Only the id is restored and the name is passed as null, so ToString returns
					// null for deserialized groups.
					return new Item(data.GetPropertyValue("Id", (string)null), null);
				}
			}

			private string _id;
			private string _itemName;

			public Item(string id, string name)
			{
				ValidationHelper.ValidateNonNullOrEmptyArgument(id, nameof(id));

				_id = id;
				_itemName = name;
			}

			public string ItemName => _itemName;

			public string Id => _id;

			public override string ToString()
			{
				return _itemName;
			}

			public override void Serialize(ISerializationData data)
			{
				base.Serialize(data);
				// The id is written alongside the base properties so the activator can rebuild the
				// group with the same id.
				data.AddReferenceType(_id, "Id");
			}
		}

		#region Constants

		/// <summary>
		/// Group ids for use with AddGroup.
		/// </summary>
		public const string MainGroup = "Main";
		public const string RenderingGroup = "Rendering";
		public const string ComputationGroup = "Computation";
		public const string EvaluationPointGroupsGroup = "EvaluationPointGroups";
		public const string MaterialsGroup = "Materials";
		public const string ApplicationSettingsGroup = "ApplicationSettings";

        #endregion Constants

        #region Private fields

        /// <summary>
        /// AddGroup adds an Item with the same id to both lists; SetDataFromEditor changes only
        /// _values.
        /// </summary>
        private List<Item> _values;
        private List<Item> _defaultValues;

        #endregion Private fields

        #region Events

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        #endregion Events

        private static ApplicationSettings _instance;

        /// <summary>
        /// Created lazily on first access. The public constructor still allows separate instances,
        /// and those do not share state with this one.
        /// </summary>
        public static ApplicationSettings Instance
        {
            get
            {
				if (_instance == null)
                {
                    _instance = new ApplicationSettings();
                }
                return _instance;
            }
        }

        public ApplicationSettings()
        {
            _values = new List<Item>();
            _defaultValues = new List<Item>();
        }

        #region Methods

        /// <summary>
        /// Adds group to Settigns
        /// </summary>
        public void AddGroup(string groupId, string name)
        {
            // Ids are compared with ordinal, case-sensitive string equality.
            if (_values.Any(v => string.Equals(v.Id, groupId)))
            {
                throw new System.InvalidOperationException("Group with this id: " + groupId + " is alredy registered.");
            }

            _values.Add(new Item(groupId, name));
            _defaultValues.Add(new Item(groupId, name));
        }

        public void AddProperties(string groupId, params DynamicProperty[] properties)
        {
            var item = _values.FirstOrDefault(i => i.Id == groupId);
            if (item == null)
            {
                throw new System.InvalidOperationException("Can't find group with id: " + groupId);
            }

            foreach (var p in properties)
            {
                item.SetValueFast(p, p.DefaultValue);
                // The defaults list receives CloneOrThis of the default value, whereas AddProperty
                // below stores the same value object in both lists.
                _defaultValues.First(i => i.Id == groupId).SetValueFast(p, p.DefaultValue.CloneOrThis());
            }
        }

        public void AddProperty(string groupId, DynamicProperty property, object value)
        {
            var item = _values.FirstOrDefault(i => i.Id == groupId);
            if (item == null)
            {
                throw new System.InvalidOperationException("Can't find group with id: " + groupId);
            }

            item.SetValueFast(property, value);
            _defaultValues.First(i => i.Id == groupId).SetValueFast(property, value);
        }

        public bool RemoveProperty(string groupId, DynamicProperty property)
        {
            var item = _values.FirstOrDefault(i => i.Id == groupId);
            // Returns false when the group is unknown or the property was not set on it; only the
            // current values change, and the default entry stays.
            return item != null && item.ClearValue(property);
        }

		/// <summary>
		/// Only the first group containing the property is used, so a property present in two
		/// groups is read from the earlier one.
		/// </summary>
		public T GetValue<T>(DynamicProperty property)
        {
            foreach (var item in _values)
            {
                if (item.Contains(property))
                {
                    return item.Value<T>(property);
                }
            }

            // An unregistered property falls back to its own default; the cast throws if that
            // default is not a T.
            return (T)property.DefaultValue;
        }

        /// <summary>
        /// Looks the property up by name rather than by DynamicProperty; returns false with
        /// default(T) when no group has a property of that name.
        /// </summary>
        public bool GetValue<T>(string propertyName, out T value)
        {
            foreach (var item in _values)
            {
                if (item.Contains(propertyName))
                {
                    value = (T)item.GetValue(propertyName, true);
                    return true;
                }
            }

            value = default(T);
            return false;
        }

		public T GetDefaultValue<T>(DynamicProperty property)
		{
			foreach (var item in _defaultValues)
			{
				if (item.Contains(property))
				{
					return item.Value<T>(property);
				}
			}

			return (T)property.DefaultValue;
		}

        public object GetValue(DynamicProperty property)
        {
            foreach (var item in _values)
            {
                if (item.Contains(property))
                {
                    return item[property];
                }
            }

            return property.DefaultValue;
        }

        public Item[] GetDataForEditor()
        {
            // Editors get clones, so their changes stay out of the live settings until
            // SetDataFromEditor is called.
            return _values.Select(i => i.Clone() as Item).ToArray();
        }

        public void SetDataFromEditor(Item[] items)
        {
            foreach (var item in items)
            {
                // Groups match by Id. A matching group is replaced wholesale by the edited item,
                // and an unknown id is appended to the current values without a default entry.
                int index = _values.IndexOf(item, (a, b) => { return a.Id == b.Id; });

                if (index < 0)
                {
                    _values.Add(item);
                }
                else
                {
                    _values[index] = item;
                }
            }

            NotifyPropertyChanged();
        }

        public void SetValue(DynamicProperty property, object value)
        {
            foreach (var item in _values)
            {
                if (item.Contains(property))
                {
                    // The value is converted to the property's type before it is stored; a
                    // property that is in no group throws below rather than being added.
                    value = property.ConvertValue(value);
                    item.SetValueFast(property, value);
                    return;
                }
            }

            throw new InvalidOperationException("Can't set value for given property: " + property.Name + ". Property is not assigned to any group.");
        }

        public void SetDefaultValue(DynamicProperty property, object value)
        {
            foreach (var item in _defaultValues)
            {
                if (item.Contains(property))
                {
                    item.SetValue(property, value);
                    return;
                }
            }

            throw new InvalidOperationException("Can't set value for given property: " + property.Name + ". Property is not assigned to any group.");
        }

        /// <summary>
        /// Resets an item in place: each default property is set to CloneOrThis of its default, and
        /// properties that exist only on the item are set to the property's own DefaultValue. First
        /// throws if no default group has the item's id.
        /// </summary>
        public void SetDefaultValues(Item item)
        {
            var itemDefaults = _defaultValues.First(i => i.Id == item.Id);
            foreach (var prop in itemDefaults.Properties)
            {
                item.SetValue(prop, itemDefaults.GetValue(prop, true).CloneOrThis());
            }

            var toBeRemoved = item.Properties.Except(itemDefaults.Properties).ToArray();
            foreach (var prop in toBeRemoved)
            {
                item.SetValue(prop, prop.DefaultValue);
            }
        }

        public void NotifyPropertyChanged()
        {
            // An empty property name in PropertyChangedEventArgs conventionally tells listeners
            // that all properties changed.
            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(string.Empty));
        }

        #endregion Methods

        #region ISerializable

        public void Serialize(ISerializationData data)
        {
            // Only current values are written; the defaults are not serialized.
            data.AddArray(_values, "Values", true, SerializationType.ReferenceType);
        }

        #endregion ISerializable

        /// <summary>
        /// Removes every group from both lists, so groups and properties must be registered again
        /// afterwards.
        /// </summary>
        public void Clear()
        {
            _values.Clear();
            _defaultValues.Clear();
        }
    }
}
