/*
 * Saves and restores the Band and BandIndex of named toolbars in a ToolBarTray, keyed by toolbar
 * name. SetupFrom or Create capture the positions, and SetupToolBarTray writes them back to
 * toolbars with matching names. Serialize and the nested Activator carry the dictionary through
 * serialization.
 */
using LorsaRa.Common.UserSettings;
using LorsaRa.Common.XML;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;

namespace LorsaRa.UI.WPF.UserSettings
{
    public class ToolBarTraySettings : UserSettingsBase
    {
        #region Class Variables

        /// <summary>
        /// Maps a toolbar name to (Band, BandIndex). While it is null, applying does nothing and
        /// lookups return null.
        /// </summary>
        private Dictionary<string, Tuple<int, int>> _toolbarsData;
        #endregion
        #region Constructor
        private ToolBarTraySettings(string id) : base(id)
        {
        }
        /// <summary>
        /// Builds the map from (name, band, index) triples; a repeated name keeps its last triple.
        /// </summary>
        public ToolBarTraySettings(string id, params Tuple<string, int, int>[] data) : base(id)
        {
            _toolbarsData = new Dictionary<string, Tuple<int, int>>();
            foreach (var item in data)
            {
                _toolbarsData[item.Item1] = Tuple.Create(item.Item2, item.Item3);
            }
        }
        #endregion
        #region Static Interface
        public static ToolBarTraySettings Create(ToolBarTray toolBarTray, string id)
        {
            var settings = new ToolBarTraySettings(id);
            settings.SetupFrom(toolBarTray);

            return settings;
        }
        public void SetupToolBarTray(ToolBarTray toolBarTray)
        {
            if (_toolbarsData == null || toolBarTray == null)
            {
                return;
            }

            foreach (var toolbarData in _toolbarsData)
            {
                // Entries with no toolbar of that name are ignored, and toolbars without an entry
                // keep their position.
                var toolBar = toolBarTray.ToolBars.FirstOrDefault(t => string.Equals(t.Name, toolbarData.Key));
                if (toolBar != null)
                {
                    toolBar.Band      = toolbarData.Value.Item1;
                    toolBar.BandIndex = toolbarData.Value.Item2;
                }
            }
        }
        /// <summary>
        /// Merges into any existing map, overwriting by name. Toolbars with empty names are
        /// skipped, since they could not be matched on restore.
        /// </summary>
        public void SetupFrom(ToolBarTray toolBarTray)
        {
            if (_toolbarsData == null)
            {
                _toolbarsData = new Dictionary<string, Tuple<int, int>>();
            }

            foreach (var toolBar in toolBarTray.ToolBars)
            {
                if (string.IsNullOrEmpty(toolBar.Name) == false)
                {
                    _toolbarsData[toolBar.Name] = Tuple.Create(toolBar.Band, toolBar.BandIndex);
                }
            }
        }
        #endregion
        #region IXmlSerializable 
        public override void Serialize(ISerializationData data)
        {
            base.Serialize(data);
            if (_toolbarsData != null)
            {
                data.AddDictionary(_toolbarsData, "_toolbarsData", false, SerializationType.Unknown, SerializationType.Unknown);
            }
        }
        #endregion
        #region Methods
        /// <summary>
        /// Returns null when nothing is stored for the name or when no map exists.
        /// </summary>
        public Tuple<int, int> GetToolbarData(string toolbarName)
        {
            Tuple<int, int> data = null;

            if (_toolbarsData != null)
            {
                _toolbarsData.TryGetValue(toolbarName, out data);
            }

            return data;
        }
        #endregion
        #region Activator
        public new class Activator : UserSettingsBase.Activator
        {
            public override object CreateObject(IDeserializationData data) => new ToolBarTraySettings(data.GetPropertyValue<string>("Id", null));
            public override void FillProperties(IDeserializationData data, object item)
            {
                base.FillProperties(data, item);

                var settings = item as ToolBarTraySettings;
                // Accepts either an array of (name, band, index) triples, converted as in the
                // public constructor, or the dictionary itself; any other value leaves the map
                // null, so SetupToolBarTray then does nothing.
                var obj      = data.GetPropertyValue("_toolbarsData");
                if (obj is Tuple<string, int, int>[])
                {
                    settings._toolbarsData = new Dictionary<string, Tuple<int, int>>();

                    var array = obj as Tuple<string, int, int>[];
                    foreach (var item2 in array)
                    {
                        settings._toolbarsData[item2.Item1] = Tuple.Create(item2.Item2, item2.Item3);
                    }
                }
                else if (obj is Dictionary<string, Tuple<int, int>>)
                {
                    settings._toolbarsData = obj as Dictionary<string, Tuple<int, int>>;
                }
            }
        }
        #endregion
    }
}
