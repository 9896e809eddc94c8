/*
 * Lists many items in a flow-document table, one column per enabled property and one cell per item
 * and property. GenerateContent drops earlier generated rows, keeps the properties whose IsEnabled
 * metadata holds without a specific item, builds columns from each one's
 * PropertiesTableColumnWidth, repeats them when several items share a row, then inserts an
 * optional header row group and one row group of item rows. When GroupDescription is set, items
 * are partitioned by its group name and each partition follows a caption row spanning the table.
 * GenerateRowsFromItems and AddPropertyValueCell fill rows; GenerateHeaderRow builds the header.
 */
using LorsaRa.Common.Collections;
using LorsaRa.Common.PropertyDefinitions;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Documents;
using static LorsaRa.Common.Metadata;
using static LorsaRa.UI.WPF.PropertyDefinitions.Helper;
using static LorsaRa.UI.WPF.UserSettings.Helper;

namespace LorsaRa.UI.WPF.Reports
{
    public class ItemsPropertiesTable : PropertiesTable
    {
        public static readonly DependencyProperty ItemsProperty = DependencyProperty.Register(
            nameof(Items), typeof(IEnumerable), typeof(ItemsPropertiesTable));

        public static readonly DependencyProperty ItemsPropertiesProperty = DependencyProperty.Register(
            nameof(ItemsProperties), typeof(IEnumerable<IProperty>), typeof(ItemsPropertiesTable));

        public static readonly DependencyProperty HeaderTemplateProperty =
            DependencyProperty.Register(
                nameof(HeaderTemplate), typeof(DataTemplate), typeof(ItemsPropertiesTable));

        /// <summary>
        /// Item slots per table row; GenerateContent treats 0 or less, and any value while
        /// ShowGroups is set, as 1.
        /// </summary>
        public static readonly DependencyProperty NumberOfItemsOnOneRowProperty = DependencyProperty.Register(
            nameof(NumberOfItemsOnOneRow), typeof(int), typeof(ItemsPropertiesTable), new PropertyMetadata(1));

        /// <summary>
        /// When set, items are grouped by its group name and each group gets a caption row styled
        /// by GroupDescriptionStyle and filled through GroupCellTemplate.
        /// </summary>
        public static readonly DependencyProperty GroupDescriptionProperty = DependencyProperty.Register(
           nameof(GroupDescription), typeof(GroupDescription), typeof(ItemsPropertiesTable), new PropertyMetadata(null));

        public static readonly DependencyProperty GroupDescriptionStyleProperty = DependencyProperty.Register(
           nameof(GroupDescriptionStyle), typeof(Style), typeof(ItemsPropertiesTable), new PropertyMetadata(null));

        public static readonly DependencyProperty GroupCellTemplateProperty = DependencyProperty.Register(
           nameof(GroupCellTemplate), typeof(DataTemplate), typeof(ItemsPropertiesTable), new PropertyMetadata(null));

        public IEnumerable Items
        {
            get => GetValue(ItemsProperty) as IEnumerable;
            set => SetValue(ItemsProperty, value);
        }

        public IEnumerable<IProperty> ItemsProperties
        {
            get => GetValue(ItemsPropertiesProperty) as IEnumerable<IProperty>;
            set => SetValue(ItemsPropertiesProperty, value);
        }

        public DataTemplate HeaderTemplate
        {
            get => GetValue(HeaderTemplateProperty) as DataTemplate;
            set => SetValue(HeaderTemplateProperty, value);
        }

        public int NumberOfItemsOnOneRow
        {
            get => (int)GetValue(NumberOfItemsOnOneRowProperty);
            set => SetValue(NumberOfItemsOnOneRowProperty, value);
        }

        public GroupDescription GroupDescription
        {
            get => (GroupDescription)GetValue(GroupDescriptionProperty);
            set => SetValue(GroupDescriptionProperty, value);
        }

        public Style GroupDescriptionStyle
        {
            get => (Style)GetValue(GroupDescriptionStyleProperty);
            set => SetValue(GroupDescriptionStyleProperty, value);
        }

        public DataTemplate GroupCellTemplate
        {
            get => (DataTemplate)GetValue(GroupCellTemplateProperty);
            set => SetValue(GroupCellTemplateProperty, value);
        }

        protected override void GenerateContent()
        {
            RemoveGeneratedRowGroups();

            var items = Items;
            var properties = ItemsProperties;
            // A null or empty item or property list leaves the table with no generated rows.
            if (items.IsNullOrEmpty() || properties.IsNullOrEmpty()) return;

            var context = this.ControlPath();
            // IsEnabled is evaluated with a null item because the columns are shared by every item
            // and cannot differ per row.
            var validProperties = properties.Where(p => LorsaRa.Common.Metadata.IsEnabled.GetValue(p.Metadata, null, context)).ToArray();
            if (validProperties.Length == 0) return;

            foreach (var p in validProperties)
            {
                var columnWidth = Metadata.PropertiesTableColumnWidth.GetValue(p.Metadata, null, context);
                Columns.Add(new TableColumn { Width = columnWidth });
            }

            int numberOfItemsOnOneRow = NumberOfItemsOnOneRow;
            // ShowGroups forces one item per row so the property group row from GenerateHeaderRow,
            // which covers one set of columns, lines up with the table.
            if (numberOfItemsOnOneRow <= 0 || ShowGroups) { numberOfItemsOnOneRow = 1; }
            if (numberOfItemsOnOneRow > 1)
            {
                // Example: 3 properties and 2 items per row give 6 columns, columns 3 to 5 copying
                // the widths of columns 0 to 2.
                int properyCount = Columns.Count;
                for (int m = 1; m < numberOfItemsOnOneRow; m++)
                    for (int p = 0; p < properyCount; p++)
                        Columns.Add(new TableColumn { Width = Columns[p].Width });
            }

            int rowIndex = GetGeneratedRowsStartIndex();

            TableRow row = null;

            if (ShowHeaderRow)
                RowGroups.Insert(rowIndex++, GenerateHeaderRow(validProperties, numberOfItemsOnOneRow, context));

            var propertiesRowGroup = new TableRowGroup();
            row = null;
            // row carries a partly filled row out of GenerateRowsFromItems when the last row is
            // not full; the check after the loop adds it.
            if (GroupDescription == null)
                GenerateRowsFromItems(items, context, validProperties, numberOfItemsOnOneRow, ref row, propertiesRowGroup);
            else
                foreach (var itemGroup in items.OfType<object>().GroupBy(i => GroupDescription.GroupNameFromItem(i, 1, CultureInfo.CurrentCulture)))
                {
                    // Adds the partial last row of the previous group before this group's caption;
                    // GroupBy keeps groups in order of first appearance, named by
                    // GroupNameFromItem at level 1 in the current culture.
                    if (row != null)
                        propertiesRowGroup.Rows.Add(row);
                    row = new TableRow();
                    var groupCell = SetupCellWithContent(new TableCell()
                    {
                        Style = GroupDescriptionStyle,
                    }, GroupCellTemplate, itemGroup.Key, null, null);

                    // The caption cell spans all columns, the repeated ones included.
                    groupCell.ColumnSpan = Columns.Count;

                    row.Cells.Capacity = 1;
                    row.Cells.Add(groupCell);
                    propertiesRowGroup.Rows.Add(row);
                    // A fresh row is passed in, so GenerateRowsFromItems does not create one for
                    // the group's first item and that row keeps its default Capacity.
                    row = new TableRow();
                    GenerateRowsFromItems(itemGroup, context, validProperties, numberOfItemsOnOneRow, ref row, propertiesRowGroup);
                }
            if (row != null)
                propertiesRowGroup.Rows.Add(row);

            RowGroups.Insert(rowIndex++, propertiesRowGroup);
        }

        private void GenerateRowsFromItems(IEnumerable items, string context,
            IProperty[] properties, int numberOfItemsOnOneRow, ref TableRow row, TableRowGroup propertiesRowGroup)
        {
            // currentCell counts items on the current row from 1; the post-increment compares
            // before counting, so with 2 items per row the first item sees 1 and the second sees 2
            // and adds the row.
            int currentCell = 1;
            foreach (var item in items)
            {
                if (row == null)
                {
                    row = new TableRow();
                    row.Cells.Capacity = properties.Length * numberOfItemsOnOneRow;
                }

                // With several items on one row, Tag ends up holding the last item placed.
                row.Tag = item;

                foreach (var property in properties)
                {
                    AddPropertyValueCell(row, item, property, context);
                }

                if (currentCell++ >= numberOfItemsOnOneRow)
                {
                    propertiesRowGroup.Rows.Add(row);
                    row = null;
                    currentCell = 1;
                }
            }
        }

        /// <summary>
        /// Adds exactly one cell for the property, so every item contributes the same number of
        /// cells and columns stay aligned.
        /// </summary>
        private void AddPropertyValueCell(TableRow row, object item, IProperty property, string context)
        {
            var propertyMetadata = property.Metadata;
            // For an item that is not a valid owner of the property, an empty cell with no
            // template, value or type is added instead of reading the value.
            if (property.IsValidOwner(item))
            {
                DataTemplate templateForValue = GetPropertyValueTemplate(propertyMetadata, item, context);
                Func<object, Paragraph> templateForValueParagraph = Metadata.ParagraphAllocator.GetValue(propertyMetadata, item, context);
                // Read with the third argument false, while the single-item tables pass true.
                object value = property.GetPropertyValue(item, context, false);
                Type valueType = property.ValueType(item);
                row.Cells.Add(SetupCellWithContent(CreateCell(property.Name, propertyMetadata, false, context), templateForValue, value, valueType, templateForValueParagraph));
            }

            else
                row.Cells.Add(SetupCellWithContent(CreateCell(property.Name, propertyMetadata, false, context), null, null, null, null));
        }

        /// <summary>
        /// Generate the Header Row Only.
        /// </summary>
        private TableRowGroup GenerateHeaderRow(IProperty[] properties, int numberOfItemsOnOneRow, string context)
        {
            TableRowGroup headerRowGroup = new TableRowGroup();
            // The group row merges consecutive properties with the same Group metadata into one
            // cell by growing its ColumnSpan; != on object compares references, so only the same
            // group object merges.
            if (ShowGroups)
            {
                var groupHeaderRow = new TableRow();
                object previousGroup = null;
                var addGroupHeaderRow = false;
                foreach (var property in properties)
                {
                    object group = Group[property.Metadata];
                    // The Cells.Count test makes the first property always open a cell, even when
                    // its group is null like previousGroup.
                    if (group != previousGroup || groupHeaderRow.Cells.Count == 0)
                    {
                        // The group row is added only if some property has a non-null group.
                        addGroupHeaderRow = addGroupHeaderRow || group != null;
                        groupHeaderRow.Cells.Add(CreateGroupCell(group));
                        previousGroup = group;
                    }
                    else
                        groupHeaderRow.Cells.Last().ColumnSpan++;
                }

                if (addGroupHeaderRow)
                    headerRowGroup.Rows.Add(groupHeaderRow);
            }

            DataTemplate headerTemplate = HeaderTemplate;
            TableRow headerRow = new TableRow();
            headerRow.Cells.Capacity = properties.Length * numberOfItemsOnOneRow;
            // Header cells repeat once per item slot so they sit above each copy of the columns.
            for (int m = 0; m < numberOfItemsOnOneRow; m++)
                foreach (var property in properties)
                {
                    var cell = CreateCell(property.Name, property.Metadata, true, context);
                    Type valueType = property.ValueType(null);
                    if (headerTemplate == null)
                    {
                        // Without HeaderTemplate the label is the property's shortcut, or its name
                        // when the shortcut is null; with a template, the IProperty itself is the
                        // content.
                        string label = property.ShortcutWithQualityFromMetadata(null, context) ??
                            property.NameWithQualityFromMetadata(null, context);
                        headerRow.Cells.Add(SetupCellWithContent(cell, null,
                            label, valueType, null));
                    }
                    else
                        headerRow.Cells.Add(SetupCellWithContent(cell, headerTemplate, property, valueType, null));
                }

            headerRowGroup.Rows.Add(headerRow);
            return headerRowGroup;
        }

        /// <summary>
        /// Throws InvalidOperationException naming the first property whose column width unit type
        /// differs from the first property's; null or empty input returns at once. Example: Star,
        /// Star, Pixel fails on the third property.
        /// </summary>
        protected static void ValidateTableColumnWidth(IEnumerable<IProperty> properties,
            string context)
        {
            if (properties.IsNullOrEmpty())
                return;
            var gridUnitType =
                Metadata.PropertiesTableColumnWidth.GetValue(properties.First().Metadata, null, context).GridUnitType;
            foreach (var property in properties.Skip(1))
            {
                var propertyGridUnitType =
                    Metadata.PropertiesTableColumnWidth.GetValue(property.Metadata, null, context).GridUnitType;
                if (propertyGridUnitType != gridUnitType)
                    throw new InvalidOperationException(
                        $"Property: {property.Name} has different column width unit type: {propertyGridUnitType.ToString()}.");
            }
        }
    }
}
