/*
 * Holds one row of a prefix mapping: an old position prefix, the prefix that replaces it, and a
 * flag that records whether the new value was edited. The numbering view model applies a row only
 * when that flag is set and the new value is non-empty. Rows are stored by Serialize and rebuilt
 * by the nested Activator, which reads the same two keys back. Rebuilding goes through the
 * constructor, so restored rows start with the flag cleared.
 */
using LorsaRa.Common;
using LorsaRa.Common.Collections;
using LorsaRa.Common.Events;
using LorsaRa.Common.PropertyDefinitions;
using LorsaRa.Common.XML;
using LorsaRa.UI.WPF.PropertyDefinitions;
using System;

namespace CalreLor.Core.AutomaticNumbering
{
    public class PrefixItem : NotifyPropertyChange, ISerializable
    {
        /// <summary>
        /// Descriptors for the two table columns; the view model puts both into its shared column
        /// list for the prefix table.
        /// </summary>
        public static readonly IProperty OldValueProperty = LorsaRa.Common.PropertyDefinitions.Helper.PropertyOf<PrefixItem>("OldValue", true, true, new ResourceValue<String>("OldValue"));
        public static readonly IProperty NewValueProperty = LorsaRa.Common.PropertyDefinitions.Helper.PropertyOf<PrefixItem>("NewValue", true, false, new ResourceValue<String>("NewValue"));

        static PrefixItem()
        {
            // Only NewValue gets this editor flag; OldValue has only a private setter.
            LorsaRa.UI.WPF.PropertyDefinitions.Metadata.ShowEditorDirectly[NewValueProperty.Metadata] = true;
        }

        /// <summary>
        /// Creates an instance of <see cref="PrefixItem"/>
        /// </summary>
        /// <param name="oldValue"></param>
        /// <param name="newValue"></param>
        public PrefixItem(String oldValue, String newValue)
        {
            // Fields are assigned directly, so no change notification is raised and HasChanged
            // stays false even when newValue is not null.
            _oldValue = oldValue;
            _newValue = newValue;
        }

        public PrefixItem()
        {
        }

        #region members

        String _oldValue;
        String _newValue;
        /// <summary>
        /// Set when a NewValue change is reported and never reset afterwards.
        /// </summary>
        Boolean _hasChanged;

        #endregion

        #region properties

        public String OldValue
        {
            get { return _oldValue; }
            private set { SetValue(nameof(OldValue), _oldValue != value, value, ref _oldValue, false); }
        }

        public String NewValue
        {
            get { return _newValue; }
            set { SetValue(nameof(NewValue), _newValue != value, value, ref _newValue, false); }
        }

        /// <summary>
        /// Gets whether the NewValue property has changed. NewValue could be empty.
        /// </summary>
        public Boolean HasChanged
        {
            get { return _hasChanged; }
        }

        #endregion

        #region ISerializable Member

        public void Serialize(LorsaRa.Common.XML.ISerializationData data)
        {
            data.AddReferenceType<String>(OldValue, "OldValue");
            data.AddReferenceType<String>(NewValue, "NewValue");
        }

        protected override void DoOnPropertyChanged(String propertyName, object newValue = null, object oldValue = null)
        {
            base.DoOnPropertyChanged(propertyName, newValue, oldValue);

            // Any reported change of NewValue marks the row, including a change to null or empty;
            // FillPositions still ignores rows whose NewValue is empty.
            if (propertyName == nameof(NewValue))
                _hasChanged = true;
        }

        #endregion

        #region IActivatorObject Implementierung
        /// <summary>
        /// Class to implement the activation of the <see cref="PrefixItem"/>  instance
        /// </summary>
        public class Activator : IObjectActivator
        {
            #region IObjectActivator Members

            public Boolean CanFillProperties
            {
                get { return false; }
            }

            public Object CreateObject(IDeserializationData data)
            {
                // Missing keys fall back to null; a null OldValue is treated as the empty prefix
                // when prefixes are matched.
                String oldValue = data.GetPropertyValue<String>("OldValue", null);
                String newValue = data.GetPropertyValue<String>("NewValue", null);

                return new PrefixItem(oldValue, newValue);
            }

            public void FillProperties(IDeserializationData data, Object item)
            {
                // CanFillProperties returns false, so filling an existing instance is not
                // supported and this method throws.
                throw new NotSupportedException();
            }

            #endregion
        }

        #endregion
    }
}
