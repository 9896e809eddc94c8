/*
 * Records the names of the columns a user keeps visible as an id-keyed setting, written as an
 * array after the id and rebuilt by the nested Activator.
 */
using LorsaRa.Common.XML;
using System;
using System.Collections.Generic;

namespace LorsaRa.Common.UserSettings
{
    public class VisibleColumnNamesUserSettings : UserSettingsBase
    {
        #region Constructors

        public VisibleColumnNamesUserSettings(string id, IEnumerable<string> visibleColumnNames) : base(id)
        {
            // The sequence is kept as given, so a deferred query is run again each time it is
            // enumerated, including during Serialize.
            _visibleColumnNames = visibleColumnNames;
        }

        #endregion Constructors

        #region Properties

        public IEnumerable<string> VisibleColumnNames => _visibleColumnNames;

        #endregion Properties

        #region Public methods

        public override void Serialize(ISerializationData data)
        {
            base.Serialize(data);
            data.AddArray(VisibleColumnNames, nameof(VisibleColumnNames), false, SerializationType.ValueType);
        }

        #endregion Public methods

        #region Private fields

        private IEnumerable<string> _visibleColumnNames;

        public class Activator : UserSettingsBase.Activator
        {
            public override object CreateObject(IDeserializationData data)
            {
                // The stored array must be castable to IEnumerable<string>, such as a string
                // array; any other type makes the cast throw.
                return new VisibleColumnNamesUserSettings(
                    (string) data.GetPropertyValue(nameof(VisibleColumnNamesUserSettings.Id)),
                    (IEnumerable<string>) data.GetPropertyValue(nameof(VisibleColumnNames)));
            }
        }

        #endregion Private fields
    }
}
