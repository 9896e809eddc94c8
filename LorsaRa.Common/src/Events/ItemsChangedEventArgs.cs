/*
 * Event arguments for a change to a collection, adding a change kind (Add, Remove, Replace or
 * Reset) to the property name and the new and old values. Each public constructor fixes the change
 * kind and places the value in the matching slot. Serialize writes the change under "Change" after
 * the base fields, and the nested Activator reads the same keys back.
 */
using System;
using LorsaRa.Common.XML;

namespace LorsaRa.Common.Events
{
    public class ItemsChangedEventArgs : PropertyChangedEventArgs
    {
        protected ItemsChangedEventArgs(string propertyName, ItemsChanges change, object newValue, object oldValue)
            : base(propertyName, newValue, oldValue)
        {
            _change = change;
        }

        /// <summary>
        /// Example: add=true with value x gives Add, NewValue x and OldValue null. add=false gives
        /// Remove, NewValue null and OldValue x.
        /// </summary>
        public ItemsChangedEventArgs(string propertyName, bool add, object value)
            : this(propertyName, add ? ItemsChanges.Add : ItemsChanges.Remove, add ? value : null, add ? null : value)
        { }

        public ItemsChangedEventArgs(string propertyName, object newValue, object oldValue)
            : this(propertyName, ItemsChanges.Replace, newValue, oldValue)
        { }

        public ItemsChangedEventArgs(string propertyName)
            : this(propertyName, ItemsChanges.Reset, null, null)
        { }

        private ItemsChanges _change;
        public ItemsChanges Change { get { return _change; } }

        public new class Activator : PropertyChangedEventArgs.Activator
        {
            public override object CreateObject(IDeserializationData data)
            {
                // A missing "Change" entry is read back as Add.
                return new ItemsChangedEventArgs(data.GetPropertyValue<string>("PropertyName", null), data.GetPropertyValue<ItemsChanges>("Change", ItemsChanges.Add), data.GetPropertyValue<object>("NewValue", null), data.GetPropertyValue<object>("OldValue", null));
            }
        }

        public override void Serialize(ISerializationData data)
        {
            base.Serialize(data);
            // Added after the base fields under "Change", the key the Activator reads.
            data.AddValueType<ItemsChanges>(_change, "Change");
        }
    }
}
