/*
 * Property change arguments that also carry the new and old values and can be serialized.
 * Serialize writes the three fields under fixed keys, and the nested Activator rebuilds from the
 * same keys. Set lets a pool reuse one object for a new notification, while the property name
 * stays fixed.
 */
using System;
using LorsaRa.Common.XML;

namespace LorsaRa.Common.Events
{
    public class PropertyChangedEventArgs : System.ComponentModel.PropertyChangedEventArgs, ISerializable
    {
        public PropertyChangedEventArgs(string propertyName, object newValue, object oldValue)
            : base(propertyName)
        {
            _newValue = newValue;
            _oldValue = oldValue;
        }

        /// <summary>
        /// False when both values are null, as with notifications raised with only a name. A real
        /// change from null to null looks the same.
        /// </summary>
        public bool HasNewAndOldValue { get { return NewValue != null || OldValue != null; } }

        private object _newValue;
        private object _oldValue;
        public object NewValue { get { return _newValue; } }
        public object OldValue { get { return _oldValue; } }

        public class Activator : IObjectActivator
        {
            public virtual object CreateObject(IDeserializationData data)
            {
                // Missing entries default to null, so partial data still gives valid arguments.
                return new PropertyChangedEventArgs(data.GetPropertyValue<string>("PropertyName", null), data.GetPropertyValue<object>("NewValue", null), data.GetPropertyValue<object>("OldValue", null));
            }

            public bool CanFillProperties
            {
                get { return false; }
            }

            public void FillProperties(IDeserializationData data, object item)
            {
                throw new NotSupportedException();
            }
        }

        public virtual void Serialize(ISerializationData data)
        {
            data.Add(PropertyName, "PropertyName");
            data.Add(NewValue, "NewValue");
            data.Add(OldValue, "OldValue");
        }

        /// <summary>
        /// The property name is fixed at construction, so only the values change. Pools rely on
        /// this and key cached objects by name.
        /// </summary>
        public void Set(object newValue, object oldValue)
        {
            _newValue = newValue;
            _oldValue = oldValue;
        }
    }
}
