/*
 * Groups the items of a collection view by the value that one IProperty yields for each item.
 * Items for which the lookup fails all share a group named null.
 */
using LorsaRa.Common.PropertyDefinitions;
using System.ComponentModel;
using System.Globalization;

namespace LorsaRa.Common.WPF.Collections
{
    public class IPropertyGroupDescription : GroupDescription
    {
        private IProperty _property;

        public IPropertyGroupDescription(IProperty property)
        {
            ValidationHelper.ValidateNonNullArgument(property, nameof(property));

            _property = property;
        }

        public override object GroupNameFromItem(object item, int level, CultureInfo culture)
        {
            object value;

            // The fully qualified name selects the PropertyDefinitions helper, because a plain
            // Helper here would resolve to the collections Helper in this namespace.
            if (LorsaRa.Common.PropertyDefinitions.Helper.TryGetValue(_property, item, out value))
            {
                return value;
            }

            return null;
        }
    }
}
