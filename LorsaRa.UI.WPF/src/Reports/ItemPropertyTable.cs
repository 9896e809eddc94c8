/*
 * Shows the value of one property of one item as a single-cell table. It reuses the Item and
 * PropertyTemplate dependency properties of ItemPropertiesTable through AddOwner and adds only
 * Property. GenerateContent drops earlier generated rows and builds nothing unless both Item and
 * Property are set and the property's IsEnabled metadata holds for that item and control path;
 * otherwise it reads the value template, value and paragraph allocator from metadata and puts the
 * cell in a new row group.
 */
using LorsaRa.Common.Collections;
using LorsaRa.Common.PropertyDefinitions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using static LorsaRa.Common.Metadata;
using static LorsaRa.UI.WPF.PropertyDefinitions.Helper;
using static LorsaRa.UI.WPF.UserSettings.Helper;

namespace LorsaRa.UI.WPF.Reports
{
    public class ItemPropertyTable : PropertiesTable
    {
        /// <summary>
        /// AddOwner shares the identifier of ItemPropertiesTable.ItemProperty, so styles and
        /// bindings written for that property apply here too.
        /// </summary>
        public static readonly DependencyProperty ItemProperty = ItemPropertiesTable.ItemProperty.AddOwner(
            typeof(ItemPropertyTable));

        public static readonly DependencyProperty PropertyProperty = DependencyProperty.Register(
            nameof(Property), typeof(IProperty), typeof(ItemPropertyTable));

        public static readonly DependencyProperty PropertyTemplateProperty =
            ItemPropertiesTable.PropertyTemplateProperty.AddOwner(typeof(ItemPropertyTable));

        public object Item
        {
            get => GetValue(ItemProperty);
            set => SetValue(ItemProperty, value);
        }

        public IProperty Property
        {
            get => GetValue(PropertyProperty) as IProperty;
            set => SetValue(PropertyProperty, value);
        }

        public DataTemplate PropertyTemplate
        {
            get => GetValue(PropertyTemplateProperty) as DataTemplate;
            set => SetValue(PropertyTemplateProperty, value);
        }

        protected override void GenerateContent()
        {
            RemoveGeneratedRowGroups();
            var item = Item;
            var property = Property;
            // Either value missing leaves the table with no generated rows.
            if (item == null || property == null)
                return;

            var metadata = property.Metadata;
            var context = this.ControlPath();
            if (!LorsaRa.Common.Metadata.IsEnabled.GetValue(metadata, item, context))
                return;

            var propertyRowGroup = new TableRowGroup();
            TableRow row = new TableRow();

            DataTemplate templateForValue = GetPropertyValueTemplate(metadata, item, context);
            object value = property.GetPropertyValue(item, context, true);
            var alocator = Metadata.ParagraphAllocator.GetValue(metadata, item, context);

            row.Cells.Add(SetupCellWithContent(CreateCell(property.Name, metadata, false, context), templateForValue, value, null, alocator));

            propertyRowGroup.Rows.Add(row);

            // Inserted at index 0 rather than at GetGeneratedRowsStartIndex, so this row group
            // comes before any other row groups of the table.
            RowGroups.Insert(0, propertyRowGroup);
        }
    }
}
