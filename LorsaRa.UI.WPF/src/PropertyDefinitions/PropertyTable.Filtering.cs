using System;

namespace LorsaRa.UI.WPF.PropertyDefinitions
{
    public partial class PropertyTable
    {
        /// <summary>Filters the items by ItemsFilters: an item is shown when it satisfies them.</summary>
        private void DoSetFilterToItems()
        {
            var view = Items;
            if (!view.CanFilter)
            {
                return;
            }
            ItemsFilterCondition condition = ItemsFilters;
            view.Filter = condition == null ? null : new Predicate<object>(condition.IsSatisfied);
        }
    }
}
