using LorsaRa.Common.Collections;
using System.Collections.Generic;

namespace LorsaRa.Common.PropertyDefinitions
{
    /// <summary>
    /// Represents the an <see cref="IPropertyProvider"/> for <see cref="IHaveEditableProperties"/> objects.
    /// </summary>
    public class EditablePropertiesProvider : PropertyProvider
    {
        /// <summary>
        /// Gets the singleton instance of <see cref="EditablePropertiesProvider"/>.
        /// </summary>
        public static readonly EditablePropertiesProvider Instance = new EditablePropertiesProvider();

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
            // DoIsValid has already ensured that the item implements IHaveEditableProperties.
            properties.Add((item as IHaveEditableProperties).EditableProperties);
        }

        /// <summary>
        /// Determines whether an object is valid for this property provider.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <returns>
        /// If item implements <see cref="IHaveEditableProperties"/> <see langword="true" />; otherwise <see langword="false" />.
        /// </returns>
        protected override bool DoIsValid(object item)
        {
            // Only objects that expose EditableProperties are handled by this provider.
            return item is IHaveEditableProperties;
        }
    }
}
