/*
 * Containment that tests an item by reading a value from it through an IProperty; subclasses
 * supply the property via PropertyInternal and decide acceptance in ContainsValue.
 */
using LorsaRa.Common.PropertyDefinitions;

namespace LorsaRa.Common.Containments
{
    public abstract class PropertyContainmentBase<T, V> : ValueContainment<T, V>, IPropertyContainment<T>
    {
        protected override bool GetValue(T item, out V value)
        {
            return Property.TryGetValue(item, out value);
        }

        protected abstract IProperty PropertyInternal { get; }

        public IProperty Property { get { return PropertyInternal; } }
    }
}
