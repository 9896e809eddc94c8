/*
 * Holds DataGrid column widths keyed by column name as a user-settings entry, writes them through
 * Serialize and rebuilds them through the nested Activator. The "Id" and "ColumnsSize" keys that
 * the Activator reads must match what the base class and Serialize write. The indexer is the
 * lookup used to size a column, and it falls back to Auto for anything unknown.
 */
using System.Collections.Generic;
using System.Windows.Controls;
using LorsaRa.Common.UserSettings;
using LorsaRa.Common.XML;
using LorsaRa.UI.WPF.XML;

namespace LorsaRa.UI.WPF.UserSettings
{
    public class ColumnsSizeUserSettings : UserSettingsBase
    {
        #region Private Fields

        /// <summary>
        /// The constructor keeps the caller's dictionary instance, so later changes the caller
        /// makes to it show here; it may be null.
        /// </summary>
        private IDictionary<string, DataGridLength> _columnsSize;

        #endregion

        #region Constructors

        public ColumnsSizeUserSettings(string id, IDictionary<string, DataGridLength> columsSize) : base(id)
        {
            _columnsSize = columsSize;
        }

        #endregion

        #region Public Properties

        public IDictionary<string, DataGridLength> ColumnsSize
        {
            get { return _columnsSize; }
        }

        #endregion

        #region Public Methods

        public override void Serialize(ISerializationData data)
        {
            base.Serialize(data);
            data.AddDictionary(ColumnsSize, "ColumnsSize", false, SerializationType.Unknown, SerializationType.Unknown);
        }

        #endregion

        #region Public Indexers

        public DataGridLength this[string name]
        {
            get
            {
                DataGridLength size = DataGridLength.Auto;
                if (_columnsSize != null)
                {
                    // On a miss, TryGetValue sets size to default(DataGridLength), not Auto, so
                    // the value is reset.
                    if (!_columnsSize.TryGetValue(name, out size))
                        size = DataGridLength.Auto;
                }
                return size;
            }
        }

        #endregion

        #region Activator

        public class Activator : UserSettingsBase.Activator
        {
            #region Public Methods

            public override object CreateObject(IDeserializationData data)
            {
                return new ColumnsSizeUserSettings(
                    (string)data.GetPropertyValue("Id"),
                    (IDictionary<string, DataGridLength>)data.GetPropertyValue("ColumnsSize")
                    );
            }

            #endregion
        }

        #endregion
    }
}
