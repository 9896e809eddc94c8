/*
 * Captures a WPF Grid's column widths and row heights as a user-settings entry and later writes
 * them back to a grid. Create takes the snapshot and SetupGrid reapplies it. Serialize and the
 * nested Activator store and restore the two arrays under the "_columnSettings" and "_rowSettings"
 * keys, which must stay in step between them. The constructor is private, so instances come only
 * from Create or from the Activator, which sets the arrays in FillProperties after CreateObject.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using LorsaRa.Common.UserSettings;
using LorsaRa.Common.XML;
using LorsaRa.UI.WPF.XML;

namespace LorsaRa.UI.WPF.UserSettings
{
    public class GridSettings : UserSettingsBase
    {
        #region Private Fields

        private GridLength[] _columnSettings;
        private GridLength[] _rowSettings;

        #endregion

        #region Constructors

        private GridSettings(string id) : base(id)
        {
        }
        #endregion

        #region Public Static Methods
        public static GridSettings Create(Grid grid, string id)
        {
            // A grid with no column or row definitions stores null for that array rather than an
            // empty one, and Serialize then leaves that key out.
            return new GridSettings(id)
            {
                _columnSettings = grid.ColumnDefinitions.Count > 0 ?
                    grid.ColumnDefinitions.Select(cd => cd.Width).ToArray() : null,
                _rowSettings = grid.RowDefinitions.Count > 0 ?
                    grid.RowDefinitions.Select(cd => cd.Height).ToArray() : null
            };
        }

        #endregion

        #region Public Methods

        public void SetupGrid(Grid grid)
        {
            // Widths are applied only when the saved count equals the grid's current count. With 3
            // saved columns and a grid that now has 4, the columns are left as they are, while the
            // rows are still checked separately.
            if (_columnSettings != null && _columnSettings.Length == grid.ColumnDefinitions.Count)
            {
                for (int i = 0; i < _columnSettings.Length; i++)
                {
                    grid.ColumnDefinitions[i].Width = _columnSettings[i];
                }
            }

            if (_rowSettings != null && _rowSettings.Length == grid.RowDefinitions.Count)
            {
                for (int i = 0; i < _rowSettings.Length; i++)
                {
                    grid.RowDefinitions[i].Height = _rowSettings[i];
                }
            }
        }

        public override void Serialize(ISerializationData data)
        {
            base.Serialize(data);

            if (_columnSettings != null)
            {
                data.AddArray(_columnSettings, "_columnSettings");
            }

            if (_rowSettings != null)
            {
                data.AddArray(_rowSettings, "_rowSettings");
            }
        }

        #endregion

        #region Activator

        public class Activator : UserSettingsBase.Activator
        {
            #region Public Methods

            public override object CreateObject(IDeserializationData data)
            {
                return new GridSettings(data.GetPropertyValue<string>("Id"));
            }

            public override void FillProperties(IDeserializationData data, object item)
            {
                base.FillProperties(data, item);

                (item as GridSettings)._columnSettings = data.GetPropertyValue<GridLength[]>("_columnSettings");
                (item as GridSettings)._rowSettings = data.GetPropertyValue<GridLength[]>("_rowSettings");
            }

            #endregion
        }

        #endregion
    }
}
