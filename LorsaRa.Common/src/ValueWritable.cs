/*
 * Keeps a value of T in a field and adds change notification, serialization and cloning. The
 * constructor goes through the Value setter, so Validate also runs on the initial value. SetValue
 * reports a change only when the default equality comparer sees a difference, and the base setter
 * raises PropertyChanged only then. The nested Activator rebuilds the object in a single step from
 * the serialized "Value" property.
 */
using LorsaRa.Common.XML;
using System;
using System.Collections.Generic;

namespace LorsaRa.Common

{
    public class ValueWritable<T> : ValueWritableBase<T>, ISerializable
    {
        private T _value;

        public ValueWritable(T value)
        {
            Value = value;
        }

        /// <summary>
        /// Each conversion from a plain T creates a new instance, with the constructor running
        /// Validate.
        /// </summary>
        public static implicit operator ValueWritable<T>(T value)
        {
            return new ValueWritable<T>(value);
        }

        public void Serialize(ISerializationData data)
        {
            data.Add(_value, nameof(Value));
        }

        protected virtual void Validate(T value)
        {
        }

        /// <summary>
        /// Reading always succeeds, so Value never throws here and GetValue(default) never returns
        /// the default.
        /// </summary>
        protected override bool GetValue(out T value, bool throwException)
        {
            value = _value;
            return true;
        }

        protected override bool SetValue(T value)
        {
            // Validate runs before the field is written, so an exception it throws leaves the old
            // value in place.
            Validate(value);
            var hasChanged = !EqualityComparer<T>.Default.Equals(_value, value);
            _value = value;
            return hasChanged;
        }

        protected override object DoClone(object context)
        {
            var clone = base.DoClone(context) as ValueWritable<T>;
            clone._value = Helper.CloneOrThis(_value);
            return clone;
        }

        public class Activator : IObjectActivator
        {
            public bool CanFillProperties
            {
                get { return false; }
            }

            public virtual object CreateObject(IDeserializationData data)
            {
                // The cast throws if the serialized property is not a T, including a null read for
                // a value-type T.
                return new ValueWritable<T>((T)data.GetPropertyValue(nameof(Value)));
            }

            public void FillProperties(IDeserializationData data, object item)
            {
            }
        }
    }
}
