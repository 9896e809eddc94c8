/*
 * Builds the table rows for a report section where each item shows its plain properties side by
 * side and its stacked properties spread over StackHeight rows. GenerateContent does the whole
 * job. It removes the rows it made before and drops disabled properties. It adds one column per
 * plain property and one per stacked column. It then inserts an optional header row group and a
 * data row group at the index the base class reports. Stacked properties fill their rows left to
 * right, row after row, and each row after the first gets empty cells under the plain columns so
 * the stacked cells stay aligned.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Documents;



namespace LorsaRa.UI.WPF.Reports
{
    /// <summary>
    /// Represents the part of a document in which the content is formatted as a table
    /// where part of the properties of each item are stacked over several rows
    /// </summary>

    public class ItemsStackedPropertiesTable : ItemsPropertiesTable
    {
        #region ItemsStackedProperties Dependency Property

        /// <summary>
        /// Identifies the ItemsStackedProperties DependencyProperty.
        /// </summary>
        public static readonly DependencyProperty ItemsStackedPropertiesProperty =
            DependencyProperty.Register("ItemsStackedProperties", typeof(IEnumerable<LorsaRa.Common.PropertyDefinitions.IProperty>), typeof(ItemsPropertiesTable));

        /// <summary>
        /// Gets or sets the properties that are displayed stacked for each item.
        /// </summary>
        public IEnumerable<LorsaRa.Common.PropertyDefinitions.IProperty> ItemsStackedProperties
        {
            get { return GetValue(ItemsStackedPropertiesProperty) as IEnumerable<LorsaRa.Common.PropertyDefinitions.IProperty>; }
            set { SetValue(ItemsStackedPropertiesProperty, value); }
        }

        #endregion

        #region StackHeight Dependency Property



        /// <summary>
        /// The default is 2 rows. GenerateContent divides the enabled stacked property count by
        /// this value to get the number of stacked columns.
        /// </summary>
        public static readonly DependencyProperty StackHeightProperty =
            DependencyProperty.Register("StackHeight", typeof(int), typeof(ItemsPropertiesTable), new PropertyMetadata(2));

        /// <summary>
        /// Gets or sets the number of rows the stacked properties of each item span.
        /// </summary>
        public int StackHeight
        {
            get { return (int)GetValue(StackHeightProperty); }
            set { SetValue(StackHeightProperty, value); }
        }

        #endregion

  
        /// <summary>
        /// Reads Items, ItemsProperties, ItemsStackedProperties and StackHeight once into locals,
        /// and every later step of the pass works from those locals.
        /// </summary>
        protected override void GenerateContent()
        {

            // Rows from an earlier pass are removed first, so a rebuild does not add a second copy
            // of the rows below the first.
            RemoveGeneratedRowGroups();
            IEnumerable items = Items;
            IEnumerable<LorsaRa.Common.PropertyDefinitions.IProperty> properties = ItemsProperties;
            IEnumerable<LorsaRa.Common.PropertyDefinitions.IProperty> stackedProperties = ItemsStackedProperties;

            // && binds tighter than ||, so nothing is generated when there are no items, or when
            // both property sets are null or empty; one empty set alone is allowed.
            if (LorsaRa.Common.Collections.Helper.IsNullOrEmpty(items) ||
                LorsaRa.Common.Collections.Helper.IsNullOrEmpty(properties) && LorsaRa.Common.Collections.Helper.IsNullOrEmpty(stackedProperties))
            {
                return;
            }

            // Stacked properties are picked by position, so an indexed list is needed: an IList is
            // used as is, any other sequence is copied to an array, and null stays null.
            IList<LorsaRa.Common.PropertyDefinitions.IProperty> stackedPropertiesList;
            if (stackedProperties is IList<LorsaRa.Common.PropertyDefinitions.IProperty>)
            {
                stackedPropertiesList = stackedProperties as IList<LorsaRa.Common.PropertyDefinitions.IProperty>;
            }
            else
            {
                stackedPropertiesList = stackedProperties != null ? stackedProperties.ToArray() : null;
            }

            int stackHeight = StackHeight;

            // This control path is passed as the context to every metadata lookup below, alongside
            // the property metadata and the owner item.
            string context = UserSettings.Helper.ControlPath(this);

            if (properties != null)
            {
                // Disabled properties are dropped before any column or cell is made, and the array
                // keeps the later loops from re-running the filter.
                properties =
                    properties.Where(p => LorsaRa.Common.Metadata.IsEnabled.GetValue(p.Metadata, null, context)).ToArray();
                foreach (LorsaRa.Common.PropertyDefinitions.IProperty p in properties)
                {
                    GridLength w = Metadata.PropertiesTableColumnWidth.GetValue(p.Metadata, null, context);
                    Columns.Add(new TableColumn() { Width = w });
                }
            }

            int stackedColumns = 0;

            if (stackedPropertiesList != null)
            {
                stackedPropertiesList =
                    stackedPropertiesList.Where(p => LorsaRa.Common.Metadata.IsEnabled.GetValue(p.Metadata, null, context))
                        .ToArray();
                // This is integer division: with 5 enabled stacked properties and StackHeight 2
                // there are 2 columns, only indexes 0 to 3 are read, and the fifth property is not
                // shown. Each stacked column takes its width from the property in the first
                // stacked row.
                stackedColumns = stackedPropertiesList.Count / stackHeight;
                for (int c = 0; c < stackedColumns; c++)
                {
                    GridLength w = Metadata.PropertiesTableColumnWidth.GetValue(stackedPropertiesList[c].Metadata, null, context);
                    Columns.Add(new TableColumn() { Width = w });
                }
            }


            // Both row groups are inserted from this index, and it is increased after the header
            // insert so the data group goes right after the header.
            int rowsStartIndex = GetGeneratedRowsStartIndex();

            if (ShowHeaderRow)
            {
                DataTemplate headerTemplate = this.HeaderTemplate;

                TableRowGroup headerRowGroup = new TableRowGroup();
                TableRow headerRow = null;

                if (properties != null)
                {
                    headerRow = new TableRow();

                    foreach (LorsaRa.Common.PropertyDefinitions.IProperty p in properties)
                    {
                        Type propertyType = p.ValueType(null);

                        headerRow.Cells.Add(SetupCellWithContent(CreateCell(p.Name, p.Metadata, true, context),
                            headerTemplate, p, propertyType));
                    }

                    headerRowGroup.Rows.Add(headerRow);
                }

                if (stackedPropertiesList != null)
                {
                    if (headerRow == null)
                    {
                        headerRow = new TableRow();
                        headerRowGroup.Rows.Add(headerRow);
                    }

                    // Header rows use the same layout as data rows: row 0 continues the row that
                    // holds the plain headers, and later rows start fresh.
                    for (int x = 0; x < stackHeight; x++)
                    {
                        // Rows after the first get one empty cell per plain property, so the
                        // stacked headers sit under the stacked columns.
                        if (x > 0)
                        {
                            headerRow = new TableRow();
                            headerRowGroup.Rows.Add(headerRow);
                            if (properties != null)
                            {
                                foreach (LorsaRa.Common.PropertyDefinitions.IProperty p in properties)
                                {
                                    headerRow.Cells.Add(new TableCell());
                                }
                            }

                        }

                        for (int c = 0; c < stackedColumns; c++)
                        {
                            // Properties are taken row by row. With 2 columns, row 0 holds
                            // properties 0 and 1 and row 1 holds 2 and 3. Unlike the plain
                            // headers, no value type is passed here.
                            LorsaRa.Common.PropertyDefinitions.IProperty p = stackedPropertiesList[stackedColumns*x + c];
                            headerRow.Cells.Add(SetupCellWithContent(CreateCell(p.Name, p.Metadata, true, context),
                            headerTemplate, p));

                        }
                    }


                }


                RowGroups.Insert(rowsStartIndex++, headerRowGroup);
            }

            // A single row group holds every item's rows. With both property sets present and
            // StackHeight 2, each item adds two rows in a row.
            TableRowGroup newRowGroup = new TableRowGroup();

            foreach (object o in items)
            {
                TableRow row = null;

                if (properties != null)
                {
                    row = new TableRow();

                    foreach (LorsaRa.Common.PropertyDefinitions.IProperty p in properties)
                    {
                        Common.MetadataCollection md = p.Metadata;
                        DataTemplate propertyValueTemplate = GetPropertyValueTemplate(md, o, context);
                        object propertyValue = PropertyDefinitions.Helper.GetPropertyValue(p, o, context, false, null);
                        Func<object, Paragraph> parAlloc = Metadata.ParagraphAllocator.GetValue(md, o, context);

                        Type valueType = p.ValueType(o);

                        // Only items the property accepts get a value. Otherwise an empty,
                        // unstyled TableCell still fills the slot so the later cells keep their
                        // columns.
                        if (p.IsValidOwner(o))
                        {
                            row.Cells.Add(SetupCellWithContent(CreateCell(p.Name, md, false, context),
                                propertyValueTemplate, propertyValue, valueType, parAlloc));
                        }
                        else
                        {
                            row.Cells.Add(new TableCell());
                        }



                    }
                    newRowGroup.Rows.Add(row);
                }

                if (stackedPropertiesList != null)
                {
                    // With no plain properties, the first stacked row is made here. With plain
                    // properties, stacked row 0 continues the row just filled.
                    if (row == null)
                    {
                        row = new TableRow();
                        newRowGroup.Rows.Add(row);
                    }

                    for (int x = 0; x < stackHeight; x++)
                    {
                        if (x > 0)
                        {
                            row = new TableRow();
                            newRowGroup.Rows.Add(row);
                            if (properties != null)
                            {
                                foreach (LorsaRa.Common.PropertyDefinitions.IProperty p in properties)
                                {
                                    row.Cells.Add(new TableCell());
                                }
                            }
                        }

                        for (int c = 0; c < stackedColumns; c++)
                        {
                            LorsaRa.Common.PropertyDefinitions.IProperty p = stackedPropertiesList[stackedColumns * x + c];
                            Common.MetadataCollection md = p.Metadata;
                            // The template, value, paragraph allocator and value type are looked
                            // up only for items the property accepts.
                            if (p.IsValidOwner(o))
                            {
                                DataTemplate propertyValueTemplate = GetPropertyValueTemplate(md, o, context);
                                object propertyValue = PropertyDefinitions.Helper.GetPropertyValue(p, o, context, false, null);
                                Func<object, Paragraph> parAlloc = Metadata.ParagraphAllocator.GetValue(md, o, context);
                                Type valueType = p.ValueType(o);

                                row.Cells.Add(SetupCellWithContent(CreateCell(p.Name, md, false, context),
                                    propertyValueTemplate, propertyValue, valueType, parAlloc));
                            }
                            else
                            {
                                // Unlike the plain columns, a stacked slot for an item the
                                // property does not apply to still gets a cell from CreateCell,
                                // with no template, value, type or allocator.
                                row.Cells.Add(SetupCellWithContent(CreateCell(p.Name, md, false, context),
                                    null, null, null, null));
                            }

                        }
                    }


                }
            }

            // The data rows go right after the header group when one was inserted.
            RowGroups.Insert(rowsStartIndex++, newRowGroup);
        }
    }
}
