/*
 * A value condition that reads a property of each item and tests the value with the wrapped
 * condition, and takes its name from the property with metadata. The read yields no value when the
 * property gives back this condition itself or a value that is not a V.
 */
using LorsaRa.Common.PropertyDefinitions;
using LorsaRa.Common.XML;

namespace LorsaRa.Common.Conditions
{

    public class PropertyCondition<T, V> : ValueCondition<T, V>, IUsePropertyWritable
    {
        protected PropertyCondition(IProperty property)
        {
            _property = property;
        }

        public PropertyCondition(IProperty property, ICondition<V> condition) :
            base(condition, property.NameWithMetadata())
        {
            _property = property;
        }

        public IProperty Property
        {
            get { return _property; }
            set
            {
                ValidationHelper.ValidateNonNullArgument(value, nameof(Property));
                this.SetValue(nameof(Property), value, ref _property);
            }
        }

        public override void Serialize(ISerializationData data)
        {
            base.Serialize(data);
            data.Add(Property, nameof(Property));
        }

        protected override bool GetValue(T item, out V value)
        {
            // The condition passes itself in and treats receiving itself back as a missing value.
            object unknown = Property[item, this];
            if (unknown == this || !(unknown is V))
            {
                value = default(V);
                // ValueCondition ignores this false and tests default(V).
                return false;
            }
            value = (V)unknown;
            return true;
        }

        public new class Activator : ConditionWithCondition<T, V>.Activator
        {
            public override object CreateObject(IDeserializationData data)
            {
                // The stored value must be a Property. The constructor used here takes only the
                // property.
                return new PropertyCondition<T, V>((IProperty)(Property)data.GetPropertyValue(nameof(Property)));
            }
        }

        private IProperty _property;
    }
}
