using System;
using System.Collections.Generic;
using System.Windows.Data;
using System.Windows.Controls;
using System.Windows;
using System.ComponentModel;
using LorsaRa.Common.PropertyDefinitions;
using LorsaRa.Common.Qualities;
using LorsaRa.Common;
using LorsaRa.Common.Collections;
using LorsaRa.Common.WPF;
using LorsaRa.Common.WPF.Collections;
using LorsaRa.Common.WPF.Converters;
using System.Collections;
using System.Windows.Documents;
using System.Linq;
using System.Globalization;
using LorsaRa.UI.WPF.MVVM;
using LorsaRa.UI.WPF.UserSettings;
using LorsaRa.UI.WPF.Reports;

namespace LorsaRa.UI.WPF.PropertyDefinitions
{
    /// <summary>
    /// Contains helper methods for WPF specific functionalities of property definitions.
    /// </summary>
    public static class Helper
    {
        /// <summary>
        /// Converts a <see cref="IProperty"/> to a <see cref="DataGridColumn"/> instance.
        /// </summary>
        /// <param name="property">The property to convert.</param>
        /// <param name="isReadOnly">Whether the column will be read only.</param>
        /// <param name="showConditionEditor">Whether to show the condition editor in the column header.</param>
        /// <param name="context">The optional column context for metadata reduction.</param>
        /// <param name="ownerType">The optional owner type for metadata reduction.</param>
        /// <param name="forceShowEditorDirectly">Whether to force editors to be always visible.</param>
        /// <returns>A data grid column.</returns>
        public static DataGridColumn ToDataGridColumn(this IProperty property, bool isReadOnly, bool showConditionEditor, string context, Type ownerType, bool forceShowEditorDirectly)
        {
            ValidationHelper.ValidateNonNullArgument(property, "property");
            string path = property.Path;
            
            var name = property.NameWithMetadata(ownerType, context);
            
            var headerTemplate = new DataTemplate()
            {
                VisualTree = new FrameworkElementFactory(typeof(PropertyColumnHeader))
            };
            headerTemplate.VisualTree.SetValue(PropertyColumnHeader.PropertyProperty, property);
            headerTemplate.VisualTree.SetValue(PropertyColumnHeader.ContextProperty, context);
            headerTemplate.VisualTree.SetValue(PropertyColumnHeader.OwnerTypeProperty, ownerType);
            headerTemplate.VisualTree.SetValue(PropertyColumnHeader.ShowPropertyConditionEditorProperty, showConditionEditor);
            
            var metadata = property.Metadata;
            var width = Metadata.PropertyTableColumnWidth.GetValueForType(metadata, ownerType, context);
            bool useSimpleColumn = Metadata.UseTextColumn.GetValueForType(metadata, ownerType, context);
            // A forced true always wins; when not forced, the metadata value decides.
            bool showEditorDirectly = forceShowEditorDirectly ? forceShowEditorDirectly : Metadata.ShowEditorDirectly.GetValueForType(metadata, ownerType, context);
            string sortPath = GetSortPath(context, ownerType, path, metadata);
            
            DataGridColumn col;
            // Metadata can only make a column read-only, never writable: the flag is ORed in and
            // only consulted when the caller did not already request read-only.
            if (!isReadOnly)
            {
                // see if we can extract the read-only not from WPF metadata:
                bool? isReadOnlyFromPropertyDefinition =
                    LorsaRa.Common.Metadata.IsReadOnly.GetValueForType(metadata, ownerType, context);
                if (isReadOnlyFromPropertyDefinition != null)
                {
                    isReadOnly |= isReadOnlyFromPropertyDefinition.Value;
                }
            }

            col = null;
            
            // A plain text column is used only when the cell never needs a live editor: either the
            // column is read-only or the editor is not shown directly. Otherwise the template
            // column path below is taken.
            if (useSimpleColumn && (isReadOnly || !showEditorDirectly))
            {
                BindingBase b = LorsaRa.Common.WPF.Metadata.ValueBinding.GetValueForType(metadata, ownerType, context);
                
                // A binding supplied through metadata wins over everything built here; the number
                // format, converter and mode below apply only when no such binding exists.
                if (b.IsNull())
                {
                    string stringFormat = LorsaRa.Common.Metadata.NumberFormat.GetValueForType(metadata, ownerType, context);
                    
                    IValueConverter c = null;
                    object converterParameter = null;
                    
                    // An empty path means the cell binds to the whole row item, so the converter
                    // receives the property as parameter to read the value itself instead of using
                    // the text converter from metadata.
                    if (string.IsNullOrEmpty(path))
                    {
                        c = LorsaRa.Common.WPF.Helper.PropertyValueConverter.Instance;
                        converterParameter = property;
                    }
                    else
                    {
                        c = Metadata.ToTextConverter.GetValueForType(metadata, ownerType, context);
                    }
                    
                    b = new Binding(path)
                    {
                        Converter = c,
                        ConverterParameter = converterParameter,
                        TargetNullValue = string.Empty,
                        StringFormat = stringFormat,
                        Mode = (isReadOnly || string.IsNullOrEmpty(path)) ? BindingMode.OneWay : BindingMode.TwoWay
                    };
                }
                
                col = new DataGridTextColumn()
                {
                    Header = property,
                    HeaderTemplate = headerTemplate,
                    Binding = b,
                    CanUserSort = LorsaRa.Common.Metadata.IsSortable.GetValueForType(metadata, ownerType, context),
                    SortMemberPath = sortPath,
                    IsReadOnly = isReadOnly,
                    Width = width
                };
            }
            else
            {
                var valueConverter = LorsaRa.Common.WPF.Metadata.ValueConverter.GetValueForType(metadata, ownerType, context);

                var editorTemplate = (DataTemplate)null;
                if (!isReadOnly)
                {
                    editorTemplate = CreatePropertyControlEditorTemplate(property, ownerType, context);
                }
                    
                var viewerTemplate = (DataTemplate)null;
                // When the editor is shown directly, the same template serves as cell and editing
                // template, so an editable cell looks identical in both states.
                if (!isReadOnly && showEditorDirectly)
                {
                    viewerTemplate = editorTemplate;
                }
                else
                {
                    bool overrideViewerTemplate = Metadata.DirectViewerTemplateToDataGridColumn.GetValueForType(metadata, ownerType, context);
                    if (overrideViewerTemplate)
                    {
                        var dataGridViewerTemplate = LorsaRa.Common.WPF.Metadata.ViewerTemplate.GetValueForType(metadata, ownerType, context);
                        if (dataGridViewerTemplate != null)
                        {
                            // create viewer template that contains the desired data 
                            viewerTemplate = LorsaRa.UI.WPF.Helper.CreateTemplate<ContentPresenter>(ContentPresenter.ContentProperty, new Binding("Item." + property.Path)
                            {
                                Mode = isReadOnly ? BindingMode.OneTime : BindingMode.OneWay,
                                RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor, typeof (DataGridRow), 1)
                            });
                            viewerTemplate.VisualTree.SetValue(FrameworkElement.MarginProperty, new Thickness(2d, 0, 2d, 0));
                            // apply template from the metadata
                            viewerTemplate.VisualTree.SetValue(ContentPresenter.ContentTemplateProperty, dataGridViewerTemplate);
                        }
                    }
                    
                    // Falls back to the generic PropertyControl viewer when the override is off or
                    // metadata supplies no viewer template.
                    if (viewerTemplate == null)
                    {
                        viewerTemplate = CreatePropertyControlViewerTemplate(property, ownerType, context);
                    }
                }

                col = new DataGridTemplateColumn()
                {
                    Header = property,
                    HeaderTemplate = headerTemplate,
                    CellTemplate = viewerTemplate,
                    CellEditingTemplate = editorTemplate,
                    CanUserSort = LorsaRa.Common.Metadata.IsSortable.GetValueForType(metadata, ownerType, context),
                    SortMemberPath = sortPath,
                    Width = width
                };
            }
            
            return col;
        }

        /// <summary>
        /// Updates the order of <see cref="DataGridColumn"/> instances
        /// according to the property definitions within this collection.
        /// </summary>
        /// <param name="columns">The columns where to change order.</param>
        /// <param name="propertyNamesOrder">The desired order of properties.</param>
        public static void UpdateColumnsOrder(this IList<DataGridColumn> columns, string[] propertyNamesOrder)
        {
            ValidationHelper.ValidateNonNullArgument(columns, "columns");
            int count = columns.Count;

            if (count == 0)
            {
                // no columns to change order
                return;
            }

            if (propertyNamesOrder == null || propertyNamesOrder.Length == 0)
            {
                // nothing to do, just keep the existing order
                return;
            }

            // Working copy of the columns; matched columns are removed so each column is placed at
            // most once, even if a name appears twice in the order.
            var rest = columns.ToList();

            // Gets a column by a property name and removes it from a column list.
            DataGridColumn GetUnprocessedColumn(string propertyName)
            {
                // iterate from behind (beware the indices!)

                for (int i = rest.Count - 1; i >= 0; i--)
                {
                    var column = rest[i];
                    var headerProperty = column.Header as IProperty;
                    string colPropertyName = headerProperty?.Name;

                    // Columns whose header is not an IProperty yield a null name and are never
                    // matched by a non-null name.
                    if (string.Equals(propertyName, colPropertyName))
                    {
                        rest.RemoveAt(i);
                        return column;
                    }
                }

                return null;
            }

            // The remaining columns are placed after the ordered ones, so keep track of the highest display index assigned so far.
            int minDisplayIndex = 0;

            // first specify the order for properties names specified in the user settings
            for (int i = 0; i < propertyNamesOrder.Length; i++)
            {
                DataGridColumn column = GetUnprocessedColumn(propertyNamesOrder[i]);

                if (column != null)
                {
                    // The display index is the position in the order array, clamped to the valid
                    // range; names with no matching column leave gaps, e.g. order {"A","X","B"}
                    // puts A at 0 and B at 2.
                    int newIndex = Math.Max(i, 0);
                    newIndex = Math.Min(newIndex, count - 1);
                    column.DisplayIndex = newIndex;
                    // Tracks the highest index given so far so the remaining columns continue
                    // after it.
                    minDisplayIndex = Math.Max(newIndex, minDisplayIndex);
                }
            }

            // set order for the rest of columns
            if (rest.Count > 0)
            {
                foreach (var column in rest)
                {
                    // Increment happens before assignment, so the first remaining column gets one
                    // past the highest ordered index, e.g. highest 2 gives 3.
                    minDisplayIndex += 1;
                    minDisplayIndex = Math.Max(minDisplayIndex, 0);
                    minDisplayIndex = Math.Min(minDisplayIndex, count - 1);
                    column.DisplayIndex = minDisplayIndex;
                }
            }
        }

        private static DataTemplate CreatePropertyControlViewerTemplate(IProperty property, Type ownerType, string context)
        {
            var dataTemplateFactory = Metadata.ViewerTemplateAllocator.GetValueForType(property.Metadata, ownerType, context);
            if (dataTemplateFactory != null)
            {
                // create it using factory
                return dataTemplateFactory(
                    new DataTemplateInput(property, null /* owner */, context, false /* showEditorDirectly */, true /* showEditorOnFocusOrCloseTimer */)
                );
            }

            var viewerFactoryElement = new FrameworkElementFactory(typeof(PropertyControl));
            // OneTime binding: the viewer is rebuilt rather than updated when the row item
            // changes.
            viewerFactoryElement.SetBinding(PropertyControl.ItemProperty, new Binding() { Mode = BindingMode.OneTime });
            viewerFactoryElement.SetValue(ValueControl.IsReadOnlyProperty, true);              // data grid should be always RO
            viewerFactoryElement.SetValue(PropertyControl.PropertyProperty, property);
            viewerFactoryElement.SetValue(FrameworkElement.MarginProperty, new Thickness(2d, 0d, 2d, 0d));

            return new DataTemplate()
            {
                VisualTree = viewerFactoryElement
            };
        }

        private static DataTemplate CreatePropertyControlEditorTemplate(IProperty property, Type ownerType, string context)
        {
            var dataTemplateFactory = Metadata.EditorTemplateAllocator.GetValueForType(property.Metadata, ownerType, context);
            if (dataTemplateFactory != null)
            {
                // create it using factory
                return dataTemplateFactory(
                    new DataTemplateInput(property, null /* owner */, context, false /* showEditorDirectly */, true /* showEditorOnFocusOrCloseTimer */)
                );
            }

            var editorFactoryElement = new FrameworkElementFactory(typeof (PropertyControl));
            // Default binding to the row item so the editor can write back through the property.
            editorFactoryElement.SetBinding(PropertyControl.ItemProperty, new Binding());
            editorFactoryElement.SetValue(ValueControl.IsReadOnlyProperty, false);        // editor is always RW
            editorFactoryElement.SetValue(PropertyControl.PropertyProperty, property);

            return new DataTemplate()
            {
                VisualTree = editorFactoryElement
            };
        }

        private static string GetSortPath(string context, Type ownerType, string path, MetadataCollection metadata)
        {
            // get the optional sort path
            var sortPath = LorsaRa.Common.Metadata.SortPath.GetValueForType(metadata, ownerType, context);
            // A metadata sort path is relative to the property value, so it is prefixed with the
            // property path; the sorted items are the rows, not the property values. Example: path
            // "Size", sort path "Value" gives "Size.Value".
            if (sortPath != null && path != null)
            {
                // fix sort path so we don't break sorting which relies on data context
                // that is different from list collection view items
                sortPath = path + '.' + sortPath;
            }
            else if (sortPath == null)
            {
                // default path is (property) path
                sortPath = path;
            }

            return sortPath;
        }
        
        /// <summary>
        /// Converts a <see cref="IProperty"/> to a <see cref="DataGridColumn"/> instance.
        /// </summary>
        /// <param name="properties">The properties to convert.</param>
        /// <param name="isReadOnly">Whether the columns will be read only.</param>
        /// <param name="showConditionEditor">Whether to show the condition editor in column headers.</param>
        /// <param name="context">The optional column context for metadata reduction.</param>
        /// <param name="itemsType">The optional owner type for metadata reduction.</param>
        /// <param name="showEditorDirectly">Whether to force editors to be always visible.</param>
        /// <returns>A collection of data grid columns.</returns>
        public static IList<DataGridColumn> ToDataGridColumns(this IEnumerable<IProperty> properties, bool isReadOnly, bool showConditionEditor, string context, Type itemsType, bool showEditorDirectly)
        {
            if (properties == null)
            {
                return null;
            }
            
            // The returned collection translates each property to a column via ToDataGridColumn
            // and keeps doing so as the source collection changes.
            return new PropertyToDataGridColumnCollection(properties, isReadOnly, showConditionEditor, context, itemsType, showEditorDirectly);
        }
        
        /// <summary>
        /// Creates a <see cref="ICollectionView"/> for the specified <see cref="IEnumerable{IProperty}"/>
        /// which uses grouping and sorting of properties.
        /// </summary>
        /// <param name="properties">The properties to view.</param>
        /// <param name="owner">The owner of the property collection (so derived properties can properly resolve the path).</param>
        /// <param name="context">The context of properties or <c>null</c>.</param>
        /// <param name="useDefaultComparer">Whether the comparer property should be default.</param>
        /// <param name="useGroups">Whether grouping by the group names should be used.</param>
        /// <param name="useRowGroups">Whether grouping by the group rows should be used.</param>
        /// <param name="filterOutDisabledProperties">Filters out properties that are disabled according to the <see cref="LorsaRa.Common.Metadata.IsEnabled"/> flag value.</param>
        /// <returns>The view.</returns>
        public static ICollectionView CreateView(this IEnumerable<IProperty> properties, PropertiesComparer comparer, object owner, string context, bool useDefaultComparer = false, bool useGroups = true, bool useRowGroups = false, bool filterOutDisabledProperties = true)
        {
            if (properties == null)
            {
                return null;
            }
            
            if (filterOutDisabledProperties)
            {
                // Materialised into an array so the enabled check runs once here rather than on
                // every enumeration of the view.
                properties = properties.Where(p => LorsaRa.Common.Metadata.IsEnabled.GetValue(p.Metadata, LorsaRa.Common.PropertyDefinitions.Helper.GetSubPropertyParentValue(owner, p), context)).ToArray();
            }

            // The default view is shared per source instance; with filtering it belongs to the new
            // array, otherwise to the caller's collection, and its groups and sort are replaced
            // below.
            var res = CollectionViewSource.GetDefaultView(properties);

            var view = res as ListCollectionView;
            // Deferring refresh makes all sort and group changes apply in a single refresh.
            using (view.DeferRefresh())
            {
                view.GroupDescriptions.Clear();

                if (useGroups)
                {
                    // first see if we have a comparer in the collection
                    if (comparer != null)
                    {
                        // A clone bound to this owner and context is used, so the caller's
                        // comparer is not reconfigured by the view.
                        view.CustomSort = comparer.ShallowClone(owner, context);
                    }
                    // if we dont and wanto to use default comparer, we set the comparer property to the default one
                    else if (useDefaultComparer)
                    {
                        view.CustomSort = LorsaRa.Common.PropertyDefinitions.Helper.GroupNameComparer as System.Collections.IComparer;
                    }

                    // Group descriptions are added in order: group name first, then row groups, so
                    // row groups nest inside named groups.
                    view.GroupDescriptions.Add(new GroupMetadataDescription(owner, context));
                }
                else if (!comparer.IsNull())
                {
                    // Without grouping the comparer is used directly, not cloned.
                    view.CustomSort = comparer;
                }

                if (useRowGroups)
                {
                    view.GroupDescriptions.Add(new RowGroupMetadataDescription(owner, context));
                }
            }

            return res;
        }

        /// <summary>
        /// Formats value using number formatting from metadata.
        /// </summary>
        /// <param name="value">Value to format.</param>
        /// <param name="metadata">Model item metadata.</param>
        /// <param name="context">Current context.</param>
        /// <param name="culture">Culture to use for formatting or app's CurrentCulture is used.</param>
        /// <param name="item">Parent item.</param>
        public static object FormatValue(object value, MetadataCollection metadata, object item, string context, CultureInfo culture = null)
        {
            // Non-formattable values, or values without a number format, are returned unchanged,
            // not converted to string.
            if (value is IFormattable)
            {
                if (culture == null)
                {
                    culture = CultureInfo.CurrentCulture;
                }

                var numberFormat = LorsaRa.Common.Metadata.NumberFormat.GetValue(metadata, item, context);
                if (numberFormat != null)
                {
                    return (value as IFormattable).ToString(numberFormat, culture);
                }
            }
            return value;
        }
       
        /// <summary>
        /// Formats value using formatting from metadata - it uses <see cref="Metadata.ToTextConverter"/> first and <see cref="LorsaRa.Common.Metadata.NumberFormat"/> otherwise.
        /// </summary>
        /// <param name="value">Value to format.</param>
        /// <param name="metadata">Model item metadata.</param>
        /// <param name="context">Current context.</param>
        /// <param name="item">Parent item.</param>
        public static object FormatValueWithToTextConverter(object value, MetadataCollection metadata, object item, string context)
        {
            var valueConverter = Metadata.ToTextConverter.GetValue(metadata, item, context);
            if (valueConverter != null)
            {
                // The text converter takes precedence; when present the number format is never
                // applied.
                return valueConverter.Convert(value, typeof(string), null /* parameter */, CultureInfo.CurrentCulture);
            }

            if (value is IFormattable)
            {
                var numberFormat = LorsaRa.Common.Metadata.NumberFormat.GetValue(metadata, item, context);
                if (numberFormat != null)
                {
                    return (value as IFormattable).ToString(numberFormat, CultureInfo.CurrentCulture);
                }
            }
            return value;
        }
        
        /// <summary>
        /// Gets the property value of the proper quality formatted using a number formatting from metadata.
        /// Quality is used mostly for displaying.
        /// </summary>
        /// <param name="property">Property to get value of.</param>
        /// <param name="item">Item to get value from.</param>
        /// <param name="context">Current context.</param>
        /// <param name="appendQualityShortcut">If <c>true</c> AND value is double or string then quality shortcut will be converted to the string.</param>
        /// <param name="culture">Culture to use for formatting or app's CurrentCulture is used.</param>
        public static object GetPropertyValue(this IProperty property, object item, string context, bool appendQualityShortcut, CultureInfo culture = null)
        {
            return FormatPropertyValue(property[item, null], property, item, context, appendQualityShortcut, culture);
        }
        
        /// <summary>
        /// Formats value of a property using metadata information.
        /// Property can convert its quality to display quality and value converter can be used for 'pre-processing' the value.
        /// Quality is used mostly for displaying.
        /// </summary>
        /// <param name="value">The value to format.</param>
        /// <param name="property">Metadata of this property is used for formatting.</param>
        /// <param name="item">Item of model.</param>
        /// <param name="context">Current context.</param>
        /// <param name="appendQualityShortcut">If <c>true</c> AND value is double or string then quality shortcut will be converted to the string.</param>
        /// <param name="culture">Culture to use for formatting or app's CurrentCulture is used.</param>
        public static object FormatPropertyValue(object value, IProperty property, object item, string context, bool appendQualityShortcut, CultureInfo culture = null)
        {
            if (culture == null)
            {
                culture = CultureInfo.CurrentCulture;
            }

            var metadata = property.Metadata;

            // first apply 'value' converter
            var valueConverter = LorsaRa.Common.WPF.Metadata.ValueConverter.GetValue(metadata, item, context);
            if (valueConverter != null)
            {
                // Order matters: the value converter runs first, then the quality conversion on
                // doubles, then the text converter, so each sees the output of the previous step.
                value = valueConverter.Convert(value, null, null, culture);
            }
            
            // then convert quality if specified
            LorsaRa.Common.Qualities.IQuality quality, displayQuality;
            metadata.GetQualityAndDisplayQuality(item, context, out quality, out displayQuality);
            // Conversion to the display quality only happens for double values and when both
            // qualities exist; afterwards the shortcut shown is the display quality's.
            if ((value is double) && quality != null && displayQuality != null)
            {
                value = LorsaRa.Common.Qualities.Helper.Convert((double)value, quality, displayQuality);
                quality = displayQuality;
            }

            // apply 'to text' converter
            var toTextConverter = Metadata.ToTextConverter.GetValue(metadata, item, context);
            if (toTextConverter != null)
            {
                value = toTextConverter.Convert(value, null, null, culture);
            }

            // add quality shortcut
            if (quality != null)
            {
                // Strings get the shortcut appended only on request; they are returned as is and
                // skip the global number formatting.
                if (value is string)
                {
                    if (appendQualityShortcut)
                    {
                        return value + " " + LorsaRa.Common.Qualities.Helper.FormatQualityShortcut(quality.Shortcut);
                    }
                    else
                    {
                        return value;
                    }
                }
                else if (value is double)
                {
                    double doubleValue = (double)value;
                    
                    // try to use metadata number formatting string for quality value too
                    if (appendQualityShortcut)
                    {
                        string valueFormat = LorsaRa.Common.Metadata.NumberFormat.GetValue(metadata, item, context);
                        if (valueFormat != null) {
                            return doubleValue.ToString(valueFormat, culture) + " " + LorsaRa.Common.Qualities.Helper.FormatQualityShortcut(quality.Shortcut);
                        } else {
                            return doubleValue.ToString(culture) + " " + LorsaRa.Common.Qualities.Helper.FormatQualityShortcut(quality.Shortcut);
                        }
                    }
                }
            }
            
            // apply 'global' number formatting
            return FormatValue(value, metadata, item, context, culture);
        }

        #region Metadata-specific templates

        /// <summary>
        /// Creates <see cref="DataTemplateInput.Property"/> editor template for UpDownDoubleViewModel.
        /// </summary>
        /// <param name="input">Template input input.</param>
        /// <param name="handlesEnter">Sets <see cref="UpDownDoubleViewModel.HandlesEnter"/></param>
        /// <returns>The template.</returns>
        public static DataTemplate CreateUpDownDoubleEditorTemplate(DataTemplateInput input, bool handlesEnter = true)
        {
            var metadata = input.Property.Metadata;
            string numberFormat = LorsaRa.Common.Metadata.NumberFormat.GetValue(metadata, input.Owner, input.Context);
            double propertyStep = LorsaRa.Common.Metadata.StepChange.GetValue(metadata, input.Owner, input.Context);

            LorsaRa.Common.Qualities.IQuality quality, displayQuality;
            metadata.GetQualityAndDisplayQuality(input.Owner, input.Context, out quality, out displayQuality);

            // sets up the default step (if not specified)
            if (double.IsNaN(propertyStep) && quality != null)
            {
                propertyStep = UpDownDoubleViewModel.GetStepChange(quality as IQuality<double>);
            }

            if (double.IsNaN(propertyStep))
            {
                propertyStep = 0d;
            }
            else
            {
                // An explicit or derived step is converted from the model quality to the display
                // quality so the spin box steps in the units shown.
                propertyStep = UpDownViewModel<double>.ConvertStep(quality as LorsaRa.Common.Qualities.IQuality<double>, displayQuality as LorsaRa.Common.Qualities.IQuality<double>, propertyStep);
            }

            // determine viewer template
            var viewerTemplate = (DataTemplate)null;
            // A quality-aware viewer is used only when qualities are shown; otherwise the host
            // gets a null viewer template.
            if (input.ShowQuality && quality != null)
            {
                viewerTemplate = LorsaRa.UI.WPF.Helper.CreateTemplate<QualifiedValueViewer>(QualifiedValueViewer.ValueProperty,
                    new Binding()
                    {
                        Mode = BindingMode.OneWay,
                    });
                viewerTemplate.VisualTree.SetValue(QualifiedValueViewer.QualityProperty, displayQuality ?? quality);
            }
            
            // determine editor binding

            var valueConverter = (IValueConverter)null;
            if (displayQuality != null)
            {
                // The editor works in display units and converts back to the model quality on
                // write.
                valueConverter = new QualifiedValueConverter(quality, displayQuality);
            }

            var editorBinding = (Binding)null;
            // see if we are creating assigning editor
            string path = input.GetBindingPath();
            // An empty path means the editor assigns the whole value instead of binding to a
            // member, and no metadata validation rule is attached in that case.
            if (string.IsNullOrEmpty(path))
            {
                editorBinding = ValueControl.CreateAssigningEditorBinding(null, valueConverter);
            }
            else
            {
                editorBinding = new Binding(path)
                {
                    Mode = BindingMode.TwoWay,
                    Converter = valueConverter
                };

                var editorBindingValidationRule = LorsaRa.Common.WPF.Metadata.ValidationRule.GetValue(metadata, input.Owner, input.Context);
                if (editorBindingValidationRule != null)
                {
                    editorBinding.ValidationRules.Add(editorBindingValidationRule);
                }
            }

            return LorsaRa.UI.WPF.MVVM.Helper.CreateViewHostTemplate<double>(viewerTemplate, editorBinding,
                (host, v) => new UpDownDoubleViewModel()
                {
                    HandlesEnter = handlesEnter,
                    Model = v,
                    Step = propertyStep,
                    StringFormat = numberFormat,
                });
        }

        /// <summary>
        /// Creates <see cref="DataTemplateInput.Property"/> viewer template for double values.
        /// </summary>
        /// <param name="input">Template input input.</param>
        /// <returns>The template.</returns>
        public static DataTemplate CreateDoubleViewerTemplate(DataTemplateInput input)
        {
            // determine value formatting
            var metadata = input.Property.Metadata;
            string numberFormat = LorsaRa.Common.Metadata.NumberFormat.GetValue(metadata, input.Owner, input.Context);

            // determine if we should pretend value is in another quality
            LorsaRa.Common.Qualities.IQuality quality, displayQuality;
            metadata.GetQualityAndDisplayQuality(input.Owner, input.Context, out quality, out displayQuality);

            // determine value converter
            var valueConverter = (IValueConverter)null;
            if (displayQuality != null && quality != null)
            {
                valueConverter = new QualifiedValueConverter(quality, displayQuality);
            }

            var toTextConverter = Metadata.ToTextConverter.GetValue(metadata, input.Owner, input.Context);

            // combine quality converter and to text converter if quality is defined too
            if (valueConverter != null && toTextConverter != null)
            {
                // if the value displayWithQuality is converted, we need to apply both transformations in the right order
                valueConverter = new SequentialConverter(new[]
                {
                    valueConverter, toTextConverter
                });
            }
            else if (valueConverter == null)
            {
                // or just the one that is defined
                valueConverter = toTextConverter;
            }
            
            // see if we pretend quality or just show what was requested by metadata
            if (input.ShowQuality && quality != null)
            {
                var dt = LorsaRa.UI.WPF.Helper.CreateTemplate<QualifiedValueViewer>(QualifiedValueViewer.ValueProperty,
                    new Binding()
                    {
                        Mode = BindingMode.OneWay,
                        Converter = valueConverter
                    });
                dt.VisualTree.SetValue(QualifiedValueViewer.QualityProperty, displayQuality ?? quality);
                // In this branch the number format is applied by the viewer rather than by the
                // binding.
                dt.VisualTree.SetValue(QualifiedValueViewer.StringFormatProperty, numberFormat);
                return dt;
            }
            
            string path = input.GetBindingPath();
            
            var viewerTemplate = LorsaRa.UI.WPF.Helper.CreateTemplate<TextBlock>(TextBlock.TextProperty,
                new Binding(path)
                {
                    StringFormat = numberFormat,
                    Mode = BindingMode.OneWay,
                    Converter = valueConverter
                });
            // Numbers are right-aligned in the text viewer.
            viewerTemplate.VisualTree.SetValue(FrameworkElement.HorizontalAlignmentProperty, HorizontalAlignment.Right);

            return viewerTemplate;
        }

        /// <summary>
        /// Creates <see cref="DataTemplateInput.Property"/> editor template for UpDownIntViewModel.
        /// </summary>
        /// <param name="input">Template input input.</param>
        /// <returns>The template.</returns>
        public static DataTemplate CreateUpDownIntEditorTemplate(DataTemplateInput input)
        {
            var metadata = input.Property.Metadata;
            string numberFormat = LorsaRa.Common.Metadata.NumberFormat.GetValue(metadata, input.Owner, input.Context);
            double propertyStep = LorsaRa.Common.Metadata.StepChange.GetValue(metadata, input.Owner, input.Context);

            LorsaRa.Common.Qualities.IQuality quality, displayQuality;
            metadata.GetQualityAndDisplayQuality(input.Owner, input.Context, out quality, out displayQuality);

            // Unlike the double editor, no default step is derived from quality; a missing step
            // becomes 0.
            if (double.IsNaN(propertyStep))
            {
                propertyStep = 0;
            }
            else
            {
                propertyStep = UpDownViewModel<double>.ConvertStep(quality as LorsaRa.Common.Qualities.IQuality<double>, displayQuality as LorsaRa.Common.Qualities.IQuality<double>, propertyStep);
            }

            // determine viewer template
            var viewerTemplate = (DataTemplate)null;
            if (input.ShowQuality && quality != null)
            {
                viewerTemplate = LorsaRa.UI.WPF.Helper.CreateTemplate<QualifiedValueViewer>(QualifiedValueViewer.ValueProperty,
                    new Binding()
                    {
                        Mode = BindingMode.OneWay,
                    });
                viewerTemplate.VisualTree.SetValue(QualifiedValueViewer.QualityProperty, displayQuality ?? quality);
            }
            
            var valueConverter = (IValueConverter)null;
            if (displayQuality != null)
            {
                valueConverter = new QualifiedValueConverter(quality, displayQuality);
            }

            var editorBinding = (Binding)null;
            string path = input.GetBindingPath();
            if (string.IsNullOrEmpty(path))
            {
                editorBinding = ValueControl.CreateAssigningEditorBinding(null, valueConverter);
            }
            else
            {
                editorBinding = new Binding(path)
                {
                    Mode = BindingMode.TwoWay,
                    Converter = valueConverter
                };

                var editorBindingValidationRule = LorsaRa.Common.WPF.Metadata.ValidationRule.GetValue(metadata, input.Owner, input.Context);
                if (editorBindingValidationRule != null)
                {
                    editorBinding.ValidationRules.Add(editorBindingValidationRule);
                }
            }

            return LorsaRa.UI.WPF.MVVM.Helper.CreateViewHostTemplate<int>(viewerTemplate, editorBinding,
                (host, v) => new UpDownIntViewModel()
                {
                    StringFormat = numberFormat,
                    Model = v,
                    Step = Convert.ToInt32(propertyStep),
                });
        }

        #endregion

        /// <summary>
        /// Associate direct editor templates to a list of <see cref="Metadata.EditorTemplateAllocator"/>.
        /// </summary>
        /// <param name="properties">List of properties to apply.</param>
        public static void SetupDirectEditor(IList<IProperty> properties)
        {
            foreach (var property in properties)
            {
                var t = property.ValueTypeSafe(null);
                Func<DataTemplateInput, DataTemplate> factoryFunc;
                // Only properties whose value type has a registered editor factory are changed;
                // others keep their allocator.
                if (PropertyControl.PropertyEditorTemplateFactories.TryGetValue(t, out factoryFunc))
                {
                    Metadata.EditorTemplateAllocator[property.Metadata] = factoryFunc;
                }
            }
        }

        /// <summary>
        /// Tries to find a focusable direct child valu control.
        /// </summary>
        public static Control FindFocusableChild(this PropertyControl pc)
        {
            if (pc.ValuePresenter.IsNull())
            {
                return null;
            }

            Control cfe = pc
                .ValuePresenter
                .AllChildren()
                .OfType<Control>()
                .FirstOrDefault(c => c.IsTabStop && c.IsVisible);

            // For an instance editor the inner editor control is returned instead; its visibility
            // is not checked, and the result can be null.
            if (cfe is InstanceValueEditor)
            {
                cfe = (cfe as InstanceValueEditor)
                    .EditorPresenter
                    .AllChildren()
                    .OfType<Control>()
                    .FirstOrDefault(c => c.IsTabStop);
            }
            return cfe;
        }

        #region Converters
        public static readonly DelegateMultiConverter PropertyNameConverter = new DelegateMultiConverter(
            (v, p) =>
            {
                if (v.IsNullOrEmpty())
                {
                    return null;
                }

                var subPropertyType = p as Type;
                var property = v[0] as IProperty;
                // With two values the second value's runtime type overrides the converter
                // parameter; a null second value gives a null type.
                if (v.Length == 2)
                {
                    subPropertyType = v[1]?.GetType();
                }

                if (property != null)
                {
                    return property.NameWithMetadata(subPropertyType);
                }

                return null;
            }
        );
        /// <summary>
        /// Converts from <see cref="IProperty"/> to a property column header string. The parameter is not used.
        /// </summary>
        public static readonly DelegateConverter PropertyNameWithQualityConverter = new DelegateConverter(
            p => (p is IProperty) ? (p as IProperty).NameWithQualityFromMetadata(ReportViewer.Current) : null
        );

        /// <summary>
        /// Converts from <see cref="IProperty"/> to a property header string.
        /// </summary>
        /// <seealso cref="IProperty.Name"/>
        public static readonly DelegateMultiConverter ItemPropertyNameConverter = new DelegateMultiConverter(
            items =>
            {
                var property = items[1] as IProperty;
                string contextPath = (items[2] is DependencyObject) ? (items[2] as DependencyObject).GetAbsoluteControlPath() : null;
                // Items are expected as owner, property, and a control whose absolute path serves
                // as context.
                return property.IsNull() ? null : property.NameWithMetadata(LorsaRa.Common.PropertyDefinitions.Helper.GetSubPropertyParentValue(items[0], property), contextPath);
            }
        );

        /// <summary>
        /// Converters &lt;Property, key&gt; := metadata[key].
        /// </summary>
        public static readonly DelegateConverter PropertyMetadataConverter = new DelegateConverter(
            (p, k) => (p is IProperty && k is string) ? (p as IProperty).Metadata.GetValue(k as string) : null
        );

        /// <summary>
        /// Returns the property row visibility condition - <see cref="Metadata{object}.Condition"/> metadata.
        /// </summary>
        public static readonly DelegateConverter PropertyConditionConverter = new DelegateConverter(
            p => (p is IProperty) ? LorsaRa.Common.Metadata<object>.Condition.GetValue((p as IProperty).Metadata, null, null) : null
        );
        #endregion

        #region sub-classes
        private class PropertyToDataGridColumnCollection : LorsaRa.Common.WPF.Collections.TranslatingObservableCollection<IProperty, DataGridColumn>
        {
            private bool _isReadOnly;
            private bool _showConditionEditor;
            private bool _showEditorDirectly;
            private string _context;
            private Type _itemsType;

            public PropertyToDataGridColumnCollection(IEnumerable properties, bool isReadOnly, bool showConditionEditor, string context, Type itemsType, bool showEditorDirectly)
                : base(properties)
            {
                _isReadOnly = isReadOnly;
                _showConditionEditor = showConditionEditor;
                _context = context;
                _itemsType = itemsType;
                _showEditorDirectly = showEditorDirectly;
                // Columns are built only after the fields are set, since translation reads them.
                Refresh();
            }

            public override DataGridColumn TranslateItem(IProperty item)
            {
                return item.ToDataGridColumn(_isReadOnly, _showConditionEditor, _context, _itemsType, _showEditorDirectly);
            }
        }
        
        private class SequentialConverter : IValueConverter
        {
            private IValueConverter[] _converters;

            public SequentialConverter(IValueConverter[] converters)
            {
                _converters = converters;
            }

            public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            {
                // Converters run in array order, each taking the previous output; conversion back
                // is not supported.
                foreach (var c in _converters) {
                    value = c.Convert(value, targetType, parameter, culture);
                }
                return value;
            }

            public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            {
                throw new NotSupportedException();
            }
        }
        #endregion
    }
}
