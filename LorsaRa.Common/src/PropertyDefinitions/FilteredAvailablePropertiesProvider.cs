using LorsaRa.Common.Collections;
using System.Collections.Generic;

namespace LorsaRa.Common.PropertyDefinitions
{
    /// <summary>
    /// Represents an <see cref="IPropertyProvider"/> for <see cref="IHaveAvailableProperties"/> objects,
    /// which has a <see cref="IEnumerable{IProperty}"/> to filter out properties.
    /// </summary>
    public class FilteredAvailablePropertiesProvider : AvailablePropertiesProvider, IFilteredPropertiesProvider
    {
        private IEnumerable<IProperty> _filteredProperties;

        /// <summary>
        /// Gets or sets the filtered properties.
        /// </summary>
        /// <value>A <see cref="IEnumerable{T}"/> of <see cref="IProperty"/>,
        /// containing all properties which should not be returned by <see cref="PropertyProvider.PropertiesOf(object)"/>.
        /// Can be <see langword="null"/>.</value>
        public IEnumerable<IProperty> FilteredProperties
        {
            get { return _filteredProperties; }
            set
            {
                // The reference check skips recomputing the properties when the same filter
                // instance is assigned again.
                if (value == _filteredProperties)
                    return;

                _filteredProperties = value;

                // Cached properties are invalidated so that the new filter takes effect.
                OnNeedDoPropertiesOf();
            }
        }

        /// <summary>
        /// Clones this instance. This means a copy of this instance is created with the same
        /// state as this instance.
        /// </summary>
        /// <returns>The newly created clone of this instance.</returns>
        public override object Clone()
        {
            var clone = base.Clone() as FilteredAvailablePropertiesProvider;

            // The clone gets its own copy of the list, so changes to the filter list do not cross
            // between instances.
            if (_filteredProperties != null)
                clone._filteredProperties = clone._filteredProperties.CloneOnlyList();

            return clone;
        }

        /// <summary>
        /// Determines properties of an object
        /// </summary>
        /// <param name="item">The object</param>
        /// <param name="properties">
        /// A <see cref="IList{T}"/> of <see cref="IProperty"/>, are the properties of <paramref name="item"/>.
        /// Do not <see langword="null"/>.
        /// </param>
        protected override void DoPropertiesOf(object item, List<IProperty> properties)
        {
            base.DoPropertiesOf(item, properties);

            // Filtering runs after the base adds the properties; Remove drops only the first match
            // of each filtered property.
            if (FilteredProperties != null)
            {
                foreach (IProperty filterProperty in FilteredProperties)

                    properties.Remove(filterProperty);
            }
        }
    }
}
