/*
 * Keeps the column definitions of a Grid inside this control in step with its items: one column
 * per IProperty item, each sized from that property's metadata. It reruns on a new items source
 * and on template application, because the Grid only exists once the template is applied.
 */
using System.Collections;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace LorsaRa.UI.WPF.PropertyDefinitions
{
    public class PropertiesItemsControl : ItemsControl
    {
        protected override void OnItemsSourceChanged(IEnumerable oldValue, IEnumerable newValue)
        {
            base.OnItemsSourceChanged(oldValue, newValue);
            ConfigureGridColumnDefinitions();
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            ConfigureGridColumnDefinitions();
        }

        private void ConfigureGridColumnDefinitions()
        {
            var grid = WPF.Helper.FindChild<Grid>(this);

            if (grid == null)
                return;

            // Clearing comes first, so a null or replaced source leaves no stale columns.
            grid.ColumnDefinitions.Clear();

            if (ItemsSource == null)
                return;

            // OfType drops items that are not IProperty, so column i matches the i-th property
            // rather than the i-th item.
            var allProperties = ItemsSource.OfType<LorsaRa.Common.PropertyDefinitions.IProperty>().ToArray();

            for (int i = 0; i < allProperties.Length; i++)
            {
                var width = Metadata.RowGroupColumnWidth[allProperties[i].Metadata];
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = width });
            }
        }
    }
}
