/*
 * Captures a PropertyTable's user-adjustable state into a UserSettingsBase that can be serialized
 * and reapplied later: sorting, hidden and ordered properties, non-default column widths and
 * per-property conditions. Create reads the table, Serialize writes only the non-empty parts, and
 * the nested Activator rebuilds an instance from the same keys. SetupPropertyTable pushes the
 * state back. Column widths are applied only when the table's absolute control path equals the
 * settings Id, and conditions are written into the properties' shared Metadata<object>.Condition
 * entries.
 */
using LorsaRa.Common;
using LorsaRa.Common.Collections;
using LorsaRa.Common.Conditions;
using LorsaRa.Common.PropertyDefinitions;
using LorsaRa.Common.UserSettings;
using LorsaRa.Common.XML;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Controls;
using PropertyTable = LorsaRa.UI.WPF.PropertyDefinitions.PropertyTable;

namespace LorsaRa.UI.WPF.UserSettings
{
    public class PropertyTableSettings : UserSettingsBase
    {
        #region Class Variables

        /// <summary>
        /// These fields stay null when the table had no such data or when the deserialized data
        /// lacked the key.
        /// </summary>
        private SortDescription[] _sortDescriptions;
        private string[]          _invisibleColumnNames;
        private string[]          _propertiesNamesOrder;

        private Dictionary<string, DataGridLength> _columnsSize;
        private Dictionary<string, ICondition>     _columnConditions;
        #endregion
        #region Constructor
        /// <summary>
        /// Private; instances come from Create or from the Activator.
        /// </summary>
        private PropertyTableSettings(string id) : base(id)
        {
        }
        #endregion
        #region Static Interface
        /// <summary>
        /// Returns null for a null table.
        /// </summary>
        public static PropertyTableSettings Create(PropertyTable propertyTable, string id)
        {
            if (propertyTable.IsNull())
            {
                return null;
            }

            var columnsSize = new Dictionary<string, DataGridLength>(propertyTable.Columns.Count);
            // Keeps every width except one that is Auto with value 1, and only for columns whose
            // header is an IProperty, keyed by property name. A column left at plain Auto is
            // therefore not saved and keeps whatever width it gets later.
            foreach (var column in propertyTable.Columns.Where(c => (c.Width.IsAuto == false || c.Width.Value != 1) && (c.Header is IProperty)))
            {
                columnsSize[(column.Header as IProperty).Name] = column.Width;
            }

            var visibleCols = propertyTable.VisibleProperties;
            var columnsConditions = new Dictionary<string, ICondition>(propertyTable.Columns.Count);
            if (visibleCols.IsNullOrEmpty() == false)
            {
                foreach (var column in visibleCols)
                {
                    // Only visible properties whose condition exists and can fail are saved.
                    var condition = Metadata<object>.Condition[column.Metadata];
                    if (condition == null || condition.IsAlwaysSatisfied())
                    {
                        continue;
                    }

                    // Takes the last IUsePropertyWritable entry in UnwrapAll's sequence. If that
                    // entry is an IConditionWithCondition, only its inner condition is stored;
                    // otherwise the whole condition is stored.
                    var writableCondition = condition.UnwrapAll(true).LastOrDefault(c => c is IUsePropertyWritable) as IConditionWithCondition;
                    if (writableCondition != null)
                    {
                        columnsConditions[column.Name] = writableCondition.Condition;
                    }
                    else
                    {
                        columnsConditions[column.Name] = condition;
                    }
                }
            }
            
            var settings = new PropertyTableSettings(id)
            {
                _sortDescriptions     = propertyTable.SortDescriptions.OfType<SortDescription>().ToArray(),
                _columnsSize          = columnsSize,
                _columnConditions     = columnsConditions
            };
            if (propertyTable.InvisiblePropertyNames != null)
            {
                settings._invisibleColumnNames = propertyTable.InvisiblePropertyNames.ToArray();
            }
            if (propertyTable.PropertiesNamesOrder != null)
            {
                settings._propertiesNamesOrder = propertyTable.PropertiesNamesOrder.ToArray<string>();
            }
            return settings;
        }
        /// <summary>
        /// Sorts are replaced, not merged. Invisible names and order are assigned as stored, so
        /// null values from settings without them overwrite the table's current ones.
        /// </summary>
        public void SetupPropertyTable(PropertyTable propertyTable)
        {
            if (propertyTable.IsNull())
            { 
                return; 
            }

            propertyTable.SortDescriptions.Clear();
            // Set the new settings
            if (_sortDescriptions.IsNullOrEmpty() == false)
            {
                propertyTable.SortDescriptions.Add(_sortDescriptions);
            }

            propertyTable.InvisiblePropertyNames = _invisibleColumnNames;
            propertyTable.PropertiesNamesOrder   = _propertiesNamesOrder;

            // Adapt Columns Settting
            this.SetupColumnsSize(propertyTable.Columns, propertyTable.GetAbsoluteControlPath());
            this.SetupPropertyConditions(propertyTable);
        }
        /// <summary>
        /// Returns without change unless id equals this settings' Id, so widths go only to the
        /// table they were captured from. Columns without a saved width keep their current width.
        /// </summary>
        public void SetupColumnsSize(IEnumerable<DataGridColumn> columns, string id)
        {
            if (string.Equals(id, base.Id) == false || columns.IsNullOrEmpty())
            { 
                return; 
            }

            if (_columnsSize.IsNullOrEmpty() == false)
            {
                DataGridLength columnSize;

                foreach (var col in columns)
                {
                    if (col.Header is IProperty && _columnsSize.TryGetValue((col.Header as IProperty).Name, out columnSize))
                    {
                        col.Width = columnSize;
                    }
                }
            }
        }
        /// <summary>
        /// Handles each saved condition whose property still exists and still has a condition;
        /// entries for missing properties are skipped. The saved value is passed through
        /// CloneOrDefault and placed either inside the writable wrapper, found by the same lookup
        /// as in Create, or as the whole metadata condition.
        /// </summary>
        public void SetupPropertyConditions(PropertyTable propertyTable)
        {
            if (_columnConditions == null)
            {
                return;
            }
            
            var properties = propertyTable.Properties;
            if (properties == null)
            {
                return;
            }

            foreach (var item in _columnConditions)
            {
                var property = properties.FirstOrDefault(p => p.Name == item.Key);
                if (property == null)
                {
                    continue;
                }

                var condition = Metadata<object>.Condition[property.Metadata];
                if (condition == null)
                {
                    continue;
                }

                // Find the least outermost Writable-Condition
                var writableCondition = condition.UnwrapAll(true).LastOrDefault(c => c is IUsePropertyWritable) as IConditionWithCondition;
                if (writableCondition != null)
                {
                    // Any exception is swallowed so that one failing condition does not stop the
                    // remaining ones.
                    try
                    {
                        writableCondition.Condition = item.Value.CloneOrDefault(null);
                    }
                    catch
                    {
                    }
                }
                else
                {
                    // A value that is not an ICondition<object> after CloneOrDefault is ignored,
                    // and the existing condition stays.
                    var objectCondition = item.Value.CloneOrDefault(null) as ICondition<object>;
                    if (objectCondition != null)
                    {
                        Metadata<object>.Condition[property.Metadata] = objectCondition;
                    }
                }
            }
        }
        #endregion
        #region IXmlSerializable 
        /// <summary>
        /// Null or empty parts are omitted; the Activator then reads them back as null.
        /// </summary>
        public override void Serialize(ISerializationData data)
        {
            base.Serialize(data);

            if (_sortDescriptions.IsNullOrEmpty() == false)
            {
                data.AddArray(_sortDescriptions, "_sortDescriptions", true, SerializationType.Unknown);
            }
            if (_invisibleColumnNames.IsNullOrEmpty() == false)
            {
                data.AddArray(_invisibleColumnNames, "_invisibleColumnNames", false, SerializationType.Unknown);
            }
            if (_propertiesNamesOrder.IsNullOrEmpty() == false)
            {
                data.AddArray(_propertiesNamesOrder, "_propertiesNamesOrder", false, SerializationType.Unknown);
            }
            if (_columnsSize.IsNullOrEmpty() == false)
            {
                data.AddDictionary(_columnsSize, "_columnsSize", false, SerializationType.Unknown, SerializationType.Unknown);
            }
            if (_columnConditions.IsNullOrEmpty() == false)
            {
                data.AddDictionary(_columnConditions, "_columnConditions", false, SerializationType.Unknown, SerializationType.Unknown);
            }
        }
        #endregion
        #region Activator
        public new class Activator : UserSettingsBase.Activator
        {
            /// <summary>
            /// Builds an empty instance from Id. FillProperties then reads each field by the same
            /// key that Serialize used, defaulting to null.
            /// </summary>
            public override object CreateObject(IDeserializationData data) => new PropertyTableSettings(data.GetPropertyValue<string>("Id", null));
            public override void FillProperties(IDeserializationData data, object item)
            {
                base.FillProperties(data, item);

                (item as PropertyTableSettings)._columnsSize      = data.GetPropertyValue<Dictionary<string, DataGridLength>>("_columnsSize", null);
                (item as PropertyTableSettings)._sortDescriptions = data.GetPropertyValue<SortDescription[]>("_sortDescriptions", null);
                (item as PropertyTableSettings)._invisibleColumnNames = data.GetPropertyValue<string[]>("_invisibleColumnNames", null);
                (item as PropertyTableSettings)._propertiesNamesOrder = data.GetPropertyValue<string[]>("_propertiesNamesOrder", null);
                (item as PropertyTableSettings)._columnConditions     = data.GetPropertyValue<Dictionary<string, ICondition>>("_columnConditions", null);
            }
        }
        #endregion
    }
}
