/*
 * Declares a find-and-replace service over object properties. It exposes the usable cultures and
 * properties, the subsets of each chosen for searching, and the full property set to work from.
 */
using LorsaRa.Common.Collections;
using LorsaRa.Common.MVVM;
using LorsaRa.Common.PropertyDefinitions;
using System.Collections;
using System.Collections.Generic;

namespace LorsaRa.Common.Text
{
    public interface IFindAndReplacePropertyService : IFindAndReplaceService
    {
        INotifyChangeList<System.Globalization.CultureInfo> Cultures { get; }
        INotifyChangeList<IProperty> UsableProperties { get; }
        INotifyChangeList<System.Globalization.CultureInfo> SearchCultures { get; }
        INotifyChangeList<IProperty> SearchProperties { get; }
        IEnumerable<IProperty> Properties { get; set; }
    }
}
