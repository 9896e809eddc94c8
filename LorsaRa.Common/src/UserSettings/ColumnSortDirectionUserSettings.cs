/*
 * Holds a user's chosen sort column path and sort direction as an id-keyed setting. Serialize
 * writes the base id, then the path as a reference value and the direction as a value type, each
 * under its property name, and the nested Activator reads the same three names back to construct a
 * new instance.
 */
using LorsaRa.Common.XML;
using System;
using System.ComponentModel;

namespace LorsaRa.Common.UserSettings
{
    public class ColumnSortDirectionUserSettings : UserSettingsBase
    {
        #region Constructors

        public ColumnSortDirectionUserSettings(
            string id,
            string columnSortPath,
            ListSortDirection sortDirection,
            bool needStore = false) : base(id)
        {
            _columnSortPath = columnSortPath;
            _sortDirection = sortDirection;
        }

        #endregion Constructors

        #region Properties

        public string ColumnSortPath => _columnSortPath;
        public ListSortDirection SortDirection => _sortDirection;

        #endregion Properties

        #region Public methods

        public override void Serialize(ISerializationData data)
        {
            base.Serialize(data);
            data.AddReferenceType(ColumnSortPath, nameof(ColumnSortPath));
            data.AddValueType(SortDirection, nameof(SortDirection));
        }

        #endregion Public methods

        #region Private fields

        private ListSortDirection _sortDirection;
        private string _columnSortPath;

        #endregion Private fields

        public class Activator : UserSettingsBase.Activator
        {
            /// <summary>
            /// The names read here must stay equal to those written by Serialize; a missing
            /// direction cannot be unboxed and makes the cast throw, while a missing path becomes
            /// null.
            /// </summary>
            public override object CreateObject(IDeserializationData data)
            {
                return new ColumnSortDirectionUserSettings(
                    (string) data.GetPropertyValue(nameof(ColumnSortDirectionUserSettings.Id)),
                    (string) data.GetPropertyValue(nameof(ColumnSortPath)),
                    (ListSortDirection) data.GetPropertyValue(nameof(SortDirection)));
            }
        }
    }
}
