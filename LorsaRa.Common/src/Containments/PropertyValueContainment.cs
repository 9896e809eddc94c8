/*
 * Property-based containment whose property is held in a field and can be replaced at runtime,
 * with the inner containment handed to the base class. It serializes the property under the name
 * Property. Its Activator rebuilds it in two steps: CreateObject makes an empty instance through
 * the protected constructor, then FillProperties lets the base fill its state before setting the
 * property field.
 */
using LorsaRa.Common.Events;
using LorsaRa.Common.PropertyDefinitions;
using LorsaRa.Common.XML;

namespace LorsaRa.Common.Containments
{
    public class PropertyValueContainment<T, V> : PropertyValueContainmentBase<T, V>
    {
        private IProperty _property;

        public PropertyValueContainment(IProperty property, IContainment<V> containment)
            :
            base(containment)
        {
            ValidationHelper.ValidateNonNullArgument(property, "Property");

            _property = property;
        }

        protected PropertyValueContainment()
        {
        }

        public IProperty Property
        {
            get
            {
                return _property;
            }
            set
            {
                // Assigning the current property returns before validation, so re-assigning the
                // same instance raises nothing.
                if (_property == value)
                    return;

                ValidationHelper.ValidateNonNullArgument(value, "Property");

                this.SetValue("Property", value, ref _property, false);
            }
        }

        public override void Serialize(ISerializationData data)
        {
            base.Serialize(data);

            data.Add(_property, "Property");
        }

        protected override IProperty PropertyInternal
        {
            get
            {
                return _property;
            }
        }

        public new class Activator : PropertyValueContainmentBase<T, V>.Activator
        {
            public override object CreateObject(IDeserializationData data)
            {
                return new PropertyValueContainment<T, V>();
            }

            public override void FillProperties(IDeserializationData data, object item)
            {
                // The field is then written directly, without validation or change notification; a
                // value that is not an IProperty leaves it null.
                base.FillProperties(data, item);

                (item as PropertyValueContainment<T, V>)._property = data.GetPropertyValue("Property") as IProperty;
            }
        }
    }
}
