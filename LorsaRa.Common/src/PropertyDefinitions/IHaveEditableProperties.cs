using System.Collections.Generic;

namespace LorsaRa.Common.PropertyDefinitions
{
    /// <summary>
    /// Represents an object that exposes editable properties.
    /// </summary>
    public interface IHaveEditableProperties
    {
        /// <summary>
        /// Gets the editable properties.
        /// </summary>
        IEnumerable<IProperty> EditableProperties { get; }
    }
}
