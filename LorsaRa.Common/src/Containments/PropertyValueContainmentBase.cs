/*
 * Base for containments that pull a value out of an item through an IProperty and pass an inner
 * containment to ContainmentWithContainment; GetValue fails when the property has no value for the
 * item.
 */
using LorsaRa.Common.PropertyDefinitions;

namespace LorsaRa.Common.Containments
{
    public abstract class PropertyValueContainmentBase<T, V> : 
        ContainmentWithContainment<T, V>, IPropertyContainment<T>
    {
        public PropertyValueContainmentBase(IContainment<V> containment)
            :
            base(containment)
        {
        }

        protected PropertyValueContainmentBase()
        {
        }

        public IProperty Property
        {
            get
            {
                return PropertyInternal;
            }
        }

        protected override bool GetValue(T item, out V value)
        {
            return Property.TryGetValue(item, out value);
        }

        protected abstract IProperty PropertyInternal { get; }
    }
}
