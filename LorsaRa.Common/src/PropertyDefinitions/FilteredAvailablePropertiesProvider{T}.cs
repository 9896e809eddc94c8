/*
 * Offers a type's available properties with a settable exclusion list: only T items are valid, and
 * any property in FilteredProperties is removed.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace LorsaRa.Common.PropertyDefinitions
{
  public class FilteredAvailablePropertiesProvider<T> : AvailablePropertiesProvider, IFilteredPropertiesProvider
    where T : IHaveAvailableProperties
  {
    private IEnumerable<IProperty> _filteredProperties;

    #region LorsaRa.Common.PropertyDefinitions.IFilteredPropertiesProvider members

    public IEnumerable<IProperty> FilteredProperties
    {
      get
      {
        return _filteredProperties;
      }
      set
      {
        // Same reference means no change; a new value triggers recomputing properties.
        if (value == _filteredProperties)
          return;
        _filteredProperties = value;
        OnNeedDoPropertiesOf();
      }
    }

    #endregion

    #region ICloneable Members

    public override object Clone()
    {
      // After the base clone, the filter list is copied so the two providers don't share it.
      FilteredAvailablePropertiesProvider<T> apl = base.Clone() as FilteredAvailablePropertiesProvider<T>;
      if (_filteredProperties != null)
        apl._filteredProperties = Collections.Helper.CloneOnlyList(apl._filteredProperties);
      return apl;
    }

    #endregion

    protected override void DoPropertiesOf(object item, List<IProperty> properties)
    {
      base.DoPropertiesOf(item, properties);
      // A null filter removes nothing.
      if (FilteredProperties != null)
        properties.RemoveAll(p => FilteredProperties.Contains(p));
    }

    protected override bool DoIsValid(object item)
    {
      return (item is T);
    }
  }
}
