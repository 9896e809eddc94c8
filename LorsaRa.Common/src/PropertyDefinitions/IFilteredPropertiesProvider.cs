using System.Collections.Generic;

namespace LorsaRa.Common.PropertyDefinitions
{
    /// <summary>
    /// Represents an object that provides IPropertyDefinition and allows to filter them.
    /// </summary>
    public interface IFilteredPropertiesProvider : IPropertyProvider
    {
        /// <summary>
        /// Gets or sets the list of filtered properties.
        /// </summary>
        IEnumerable<IProperty> FilteredProperties { get; set; }
    }
}
