using System.Collections.Generic;

namespace LorsaRa.Common.PropertyDefinitions
{
    /// <summary>
    /// Represents an object that exposes available properties.
    /// </summary>
    public interface IHaveAvailableProperties
    {
        /// <summary>
        /// Gets the available propeties.
        /// </summary>
        IEnumerable<IProperty> AvailableProperties { get; }
    }
}
