using LorsaRa.Common.Collections;
using System.Collections.Generic;

namespace LorsaRa.Common.PropertyDefinitions
{
    /// <summary>
    /// Represents an <see cref="IPropertyProvider"/> for <see cref="IHaveAvailableProperties"/> objects.
    /// </summary>
    public class AvailablePropertiesProvider : PropertyProvider
    {
        /// <summary>
        /// Gets the singleton instance of <see cref="AvailablePropertiesProvider"/>.
        /// </summary>
        public static readonly AvailablePropertiesProvider Instance = new AvailablePropertiesProvider();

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
            // DoIsValid has already ensured that the item implements IHaveAvailableProperties, so
            // the cast yields a non-null value.
            properties.Add((item as IHaveAvailableProperties).AvailableProperties);
        }

        /// <summary>
        /// Determines whether an object is valid for this property provider.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <returns>
        /// If item implements <see cref="IHaveAvailableProperties"/> <see langword="true" />; otherwise <see langword="false" />.
        /// </returns>
        protected override bool DoIsValid(object item)
        {
            // Only objects that expose their own AvailableProperties are handled by this provider.
            return item is IHaveAvailableProperties;
        }
    }
}
