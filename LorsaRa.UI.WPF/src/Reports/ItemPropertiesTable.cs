/*
 * Lays out the enabled properties of one item as a flow-document table of name and value cells.
 * GenerateContent drops the row groups an earlier call generated, keeps the properties of
 * ItemProperties whose IsEnabled metadata holds for Item and the control path, optionally sorts
 * them, then builds the columns, an optional header row group and one properties row group,
 * inserting them from GetGeneratedRowsStartIndex onward. ColumnCount sets how many properties
 * share a table row; with ShowPropertyHeaders each property takes a header cell and a value cell,
 * otherwise only a value cell. PropertyNameConverter gives bindings the same metadata-aware name
 * the default header cells show.
 */
using LorsaRa.Common;
using LorsaRa.Common.Collections;
using LorsaRa.Common.PropertyDefinitions;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Documents;
using static LorsaRa.Common.Metadata;
using static LorsaRa.Common.PropertyDefinitions.Helper;
using static LorsaRa.UI.WPF.PropertyDefinitions.Helper;
using static LorsaRa.UI.WPF.PropertyDefinitions.GroupMetadataDescription;
using static LorsaRa.UI.WPF.UserSettings.Helper;

namespace LorsaRa.UI.WPF.Reports
{
    public class ItemPropertiesTable : PropertiesTable
    {
        public static readonly DependencyProperty ItemProperty = DependencyProperty.Register(
            nameof(Item), typeof(object), typeof(ItemPropertiesTable));

        public static readonly DependencyProperty ItemPropertiesProperty = DependencyProperty.Register(
            nameof(ItemProperties), typeof(IEnumerable<IProperty>), typeof(ItemPropertiesTable));

        public static readonly DependencyProperty PropertyHeaderTemplateProperty =
            DependencyProperty.Register(
                nameof(PropertyHeaderTemplate), typeof(DataTemplate), typeof(ItemPropertiesTable));

        public static readonly DependencyProperty ValueHeaderTemplateProperty =
            DependencyProperty.Register(
                nameof(ValueHeaderTemplate), typeof(DataTemplate), typeof(ItemPropertiesTable));

        public static readonly DependencyProperty PropertyTemplateProperty = DependencyProperty.Register(
                nameof(PropertyTemplate), typeof(DataTemplate), typeof(ItemPropertiesTable));

        /// <summary>
        /// Number of properties placed side by side on one table row; the default 1 gives one
        /// property per row.
        /// </summary>
        public static readonly DependencyProperty ColumnCountProperty = DependencyProperty.Register(
            nameof(ColumnCount), typeof(int), typeof(ItemPropertiesTable), new PropertyMetadata(1));

        /// <summary>
        /// Share of the total star width given to header columns, split evenly among the
        /// ColumnCount pairs; value columns get the rest, 1 minus this ratio, so the default 0.5
        /// makes them equal.
        /// </summary>
        public static readonly DependencyProperty PropertyHeaderWidthRatioProperty =
            DependencyProperty.Register(
                nameof(PropertyHeaderWidthRatio), typeof(double), typeof(ItemPropertiesTable),
                new PropertyMetadata(0.5));

        public static readonly DependencyProperty ValueWidthProperty = DependencyProperty.Register(
            "ValueWidth", typeof(GridLength), typeof(ItemPropertiesTable),
            new PropertyMetadata(GridLength.Auto));

        /// <summary>
        /// When false only value cells are generated, the table gets a single column, and the
        /// header row is left out even if ShowHeaderRow is set.
        /// </summary>
        public static readonly DependencyProperty ShowPropertyHeadersProperty = DependencyProperty.Register(
            nameof(ShowPropertyHeaders), typeof(bool), typeof(ItemPropertiesTable), new PropertyMetadata(true));

        /// <summary>
        /// Optional ordering for the enabled properties; it is null by default, and then they keep
        /// the order of ItemProperties.
        /// </summary>
        public static readonly DependencyProperty PropertiesComparerProperty =
            DependencyProperty.Register(
                nameof(PropertiesComparer), typeof(PropertiesComparer), typeof(ItemPropertiesTable),
                new PropertyMetadata());

        /// <summary>
        /// Multi-value converter whose first value is an IProperty and second the owning
        /// ItemPropertiesTable; it returns the property name resolved against that table's Item and
        /// control path, the same text GenerateContent uses for default header cells.
        /// </summary>
        public class PropertyNameConverter : IMultiValueConverter
        {
            /// <summary>
            /// The converter has no fields, so this one instance can serve every binding.
            /// </summary>
            public static readonly PropertyNameConverter Instance = new PropertyNameConverter();

            public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
            {
                // A wrong count, or a value of the wrong type such as
                // DependencyProperty.UnsetValue, yields null rather than an exception.
                if (values == null || values.Length != 2)
                    return null;

                if (!(values[0] is IProperty property) || !(values[1] is ItemPropertiesTable control))
                    return null;

                return property.NameWithMetadata(control.Item, control.ControlPath());
            }

            public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
            {
                // Only one-way bindings are supported; a name cannot be turned back into a
                // property and a table.
                throw new NotSupportedException();
            }
        }

        public object Item
        {
            get => GetValue(ItemProperty);
            set => SetValue(ItemProperty, value);
        }

        public IEnumerable<IProperty> ItemProperties
        {
            get => GetValue(ItemPropertiesProperty) as IEnumerable<IProperty>;
            set => SetValue(ItemPropertiesProperty, value);
        }

        public DataTemplate PropertyHeaderTemplate
        {
            get => GetValue(PropertyHeaderTemplateProperty) as DataTemplate;
            set => SetValue(PropertyHeaderTemplateProperty, value);
        }

        public DataTemplate PropertyTemplate
        {
            get => GetValue(PropertyTemplateProperty) as DataTemplate;
            set => SetValue(PropertyTemplateProperty, value);
        }

        public DataTemplate ValueHeaderTemplate
        {
            get => GetValue(ValueHeaderTemplateProperty) as DataTemplate;
            set => SetValue(ValueHeaderTemplateProperty, value);
        }

        public int ColumnCount
        {
            get => (int)GetValue(ColumnCountProperty);
            set => SetValue(ColumnCountProperty, value);
        }

        public double PropertyHeaderWidthRatio
        {
            get => (double)GetValue(PropertyHeaderWidthRatioProperty);
            set => SetValue(PropertyHeaderWidthRatioProperty, value);
        }

        public bool ShowPropertyHeaders
        {
            get => (bool)GetValue(ShowPropertyHeadersProperty);
            set => SetValue(ShowPropertyHeadersProperty, value);
        }

        public PropertiesComparer PropertiesComparer
        {
            get => (PropertiesComparer)GetValue(PropertiesComparerProperty);
            set => SetValue(PropertiesComparerProperty, value);
        }

        /// <summary>
        /// Rebuilds the generated rows from the current property values; the first step removes the
        /// row groups a previous call generated so rows are not duplicated.
        /// </summary>
        protected override void GenerateContent()
        {
            RemoveGeneratedRowGroups();

            var item = Item;
            var properties = ItemProperties;
            // No item, or a null or empty property list, leaves the table with no generated rows.
            if (item == null || properties.IsNullOrEmpty()) return;

            var context = this.ControlPath();
            // IsEnabled is evaluated per property against this item and the control path, so one
            // property list can yield different rows for different items.
            var validProperties = properties.Where(p => LorsaRa.Common.Metadata.IsEnabled.GetValue(p.Metadata, item, context)).ToList();
            // If every property is disabled nothing is added, not even columns or the header row.
            if (validProperties.Count == 0) return;

            var comparer = this.PropertiesComparer;
            if (comparer != null)
            {
                // Sorting uses the result of ShallowClone bound to the item and context, not the
                // instance stored in PropertiesComparer; List.Sort is not stable, so properties
                // the comparer ties may change places.
                comparer = comparer.ShallowClone(item, context);
                validProperties.Sort(comparer);
            }

            int rowIndex = GetGeneratedRowsStartIndex();
            bool showPropertyHeaders = ShowPropertyHeaders;
            int columnCount = ColumnCount;
            // Example: ratio 0.3 and ColumnCount 2 give header columns of 0.15* and value columns
            // of 0.35*, added as header, value, header, value so each row's cell pairs line up
            // with them.
            if (showPropertyHeaders)
            {
                double phw = PropertyHeaderWidthRatio;
                double vw = 1 - phw;
                double phcw = phw / columnCount;
                double vcw = vw / columnCount;
                for (int i = 0; i < columnCount; i++)
                {
                    Columns.Add(new TableColumn { Width = new GridLength(phcw, GridUnitType.Star) });
                    Columns.Add(new TableColumn { Width = new GridLength(vcw, GridUnitType.Star) });
                }
            }
            else
                Columns.Add(new TableColumn());

            // The header row needs both the base ShowHeaderRow flag and property headers; its
            // cells, two per logical column, have null content, so their text comes from
            // PropertyHeaderTemplate and ValueHeaderTemplate.
            if (ShowHeaderRow && showPropertyHeaders)
            {
                var propertyHeaderTemplate = PropertyHeaderTemplate;
                var valueHeaderTemplate = ValueHeaderTemplate;
                var headerRowGroup = new TableRowGroup();
                var headerRow = new TableRow();
                headerRow.Cells.Capacity = columnCount;
                for (var i = 0; i < columnCount; i++)
                {
                    headerRow.Cells.Add(SetupCellWithContent(CreateCell(null, null, true, context),
                        propertyHeaderTemplate, null, null, null));
                    headerRow.Cells.Add(SetupCellWithContent(CreateCell(null, null, false, context),
                        valueHeaderTemplate, null, null, null));
                }
                headerRowGroup.Rows.Add(headerRow);

                // The post-increment leaves rowIndex after the header group, so the properties
                // group is inserted below it.
                RowGroups.Insert(rowIndex++, headerRowGroup);
            }

            var propertyTemplate = PropertyTemplate;
            var propertiesRowGroup = new TableRowGroup();

            if (ShowGroups)
            {
                // GroupBy keeps group names in order of first appearance and keeps the sorted
                // order inside each group, so sorting before grouping still holds within groups.
                foreach (var propertyGroup in validProperties.GroupBy(p => GroupName(p, item, context)))
                {
                    // The caption row has one cell; CreateGroupCell spans it over every column
                    // added above, which is why columns are built before any rows.
                    var headerCell = CreateGroupCell(propertyGroup.Key);
                    var headerRow = new TableRow();
                    headerRow.Cells.Add(headerCell);
                    propertiesRowGroup.Rows.Add(headerRow);

                    // currentCell restarts at 0 for each group, so a group never continues a
                    // partly filled row of the previous one; headerRow is replaced by a fresh row
                    // on the group's first property.
                    int currentCell = 0;
                    foreach (var property in propertyGroup)
                    {
                        if (currentCell == 0)
                        {
                            headerRow = new TableRow();
                        }

                        MetadataCollection metadata = property.Metadata;
                        DataTemplate templateForValue = GetPropertyValueTemplate(metadata, item, context);
                        object value = property.GetPropertyValue(item, context, true);
                        if (showPropertyHeaders)
                        {
                            // Without a PropertyTemplate the header cell shows the metadata-aware
                            // name as text; with one, the template receives the IProperty itself
                            // as content.
                            if (propertyTemplate == null)
                            {
                                var defaultHeader = property.NameWithMetadata(Item, context);
                                headerRow.Cells.Add(SetupCellWithContent(CreateCell(property.Name, metadata, true, context), null, defaultHeader, null, null));
                            }
                            else
                            {
                                headerRow.Cells.Add(SetupCellWithContent(CreateCell(property.Name, metadata, true, context), propertyTemplate, property, null, null));
                            }
                        }

                        // Per-property paragraph factory taken from metadata and passed to
                        // SetupCellWithContent along with the value template.
                        var alocator = Metadata.ParagraphAllocator.GetValue(metadata, item, context);

                        headerRow.Cells.Add(SetupCellWithContent(CreateCell(property.Name, metadata, false, context), templateForValue, value, null, alocator));

                        // Example: five properties with ColumnCount 2 fill rows of 2, 2 and 1
                        // properties; each full row is added here.
                        if (++currentCell >= columnCount)
                        {
                            currentCell = 0;
                            propertiesRowGroup.Rows.Add(headerRow);
                        }
                    }

                    // Adds the last partial row, which the check above never added because
                    // currentCell did not reach ColumnCount.
                    if (currentCell != 0)
                        propertiesRowGroup.Rows.Add(headerRow);
                }

            }
            else
            {
                // Same packing as the grouped branch over the whole list, without caption rows; a
                // row is created on the first property of each row, so row is set before any cell
                // is added.
                TableRow row = null;
                int currentCell = 0;
                foreach (var property in validProperties)
                {
                    if (currentCell == 0)
                    {
                        row = new TableRow();
                        row.Cells.Capacity = columnCount;
                    }

                    MetadataCollection metadata = property.Metadata;
                    DataTemplate templateForValue = GetPropertyValueTemplate(metadata, item, context);
                    object value = property.GetPropertyValue(item, context, true);
                    if (showPropertyHeaders)
                    {
                        if (propertyTemplate == null)
                        {
                            var defaultHeader = property.NameWithMetadata(Item, context);
                            row.Cells.Add(SetupCellWithContent(CreateCell(property.Name, metadata, true, context), null, defaultHeader, null, null));
                        }
                        else
                        {
                            row.Cells.Add(SetupCellWithContent(CreateCell(property.Name, metadata, true, context), propertyTemplate, property, null, null));
                        }
                    }

                    var alocator = Metadata.ParagraphAllocator.GetValue(metadata, item, context);

                    row.Cells.Add(SetupCellWithContent(CreateCell(property.Name, metadata, false, context), templateForValue, value, null, alocator));

                    if (++currentCell >= columnCount)
                    {
                        currentCell = 0;
                        propertiesRowGroup.Rows.Add(row);
                    }
                }
                if (currentCell != 0)
                    propertiesRowGroup.Rows.Add(row);

            }

            // All property rows, group caption rows included, go into this single row group,
            // placed after the header group.
            RowGroups.Insert(rowIndex++, propertiesRowGroup);
        }

        /// <summary>
        /// Makes a group caption cell span every column present, whatever ColumnCount and
        /// ShowPropertyHeaders produced, for example 4 columns for ColumnCount 2 with headers.
        /// </summary>
        protected override TableCell CreateGroupCell(object @group)
        {
            var cell = base.CreateGroupCell(group);
            cell.ColumnSpan = Columns.Count;
            return cell;
        }
    }
}
