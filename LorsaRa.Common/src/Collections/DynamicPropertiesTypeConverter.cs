using System.ComponentModel;

namespace LorsaRa.Common.Collections
{
    /// <summary>
    /// Shows the dynamic properties of a <see cref="DynamicProperties"/> as expandable sub-properties.
    /// </summary>
    public class DynamicPropertiesTypeConverter : ExpandableObjectConverter
    {
    }
}
