/*
 * Shows three numeric dimensions stored in a DynamicProperties owner as one read-only text value.
 * GetValue reads the three dimension properties as meters and converts them to the display quality
 * when one is set. It then formats each value with the owner's number format metadata, if there is
 * one, and appends the unit shortcut. Writing the value is rejected.
 */
using LorsaRa.Common;
using LorsaRa.Common.Collections;
using static LorsaRa.Common.Metadata;
using LorsaRa.Common.Qualities;
using static LorsaRa.Common.Qualities.SI.Base;
using LorsaRa.Common.PropertyDefinitions;

namespace LorsaRa.Products
{
    public class DimensionsProperty : Property
    {
        /// <summary>
        /// When null, values stay in meters and the meter shortcut is used.
        /// </summary>
        private IQuality<double> _displayQuality;
        private DynamicProperty[] _dimensionProperties;

        #region Constructors
        public DimensionsProperty(string name,
            IQuality<double> displayQuality,
            DynamicProperty dimensionProperty1,
            DynamicProperty dimensionProperty2,
            DynamicProperty dimensionProperty3)

            : base(name, null, typeof(DynamicProperties), new MetadataCollection())
        {
            _displayQuality = displayQuality;
            // The argument order sets the order of the three numbers in the text.
            _dimensionProperties = new DynamicProperty[] { dimensionProperty1, dimensionProperty2, dimensionProperty3 };
        }
        #endregion
        #region Public Properties
        public IQuality<double> DisplayQuality
        {
            get { return _displayQuality; }
            set { _displayQuality = value; }
        }
        #endregion
        #region Protected Methods
        protected override object GetDefaultValue(object owner)
        {
            return null;
        }
        protected override bool GetIsReadOnly(object owner)
        {
            return true;
        }
        /// <summary>
        /// A non-DynamicProperties owner yields false and a null value; throwExceptionIfNotFound is
        /// never read.
        /// </summary>
        protected override bool GetValue(object owner, out object value, bool throwExceptionIfNotFound)
        {
            DynamicProperties properties = owner as DynamicProperties;
            if (TypeHelper.IsNull(properties) )
            {
                value = null;
                return false;
            }
            double dim1 = LorsaRa.Common.Collections.Helper.Value<double>(properties, _dimensionProperties[0]);
            double dim2 = LorsaRa.Common.Collections.Helper.Value<double>(properties, _dimensionProperties[1]);
            double dim3 = LorsaRa.Common.Collections.Helper.Value<double>(properties, _dimensionProperties[2]);

            // Stored dimensions are treated as meters, so conversion always starts from Meter.
            if (_displayQuality != null)
            {
                dim1 = LorsaRa.Common.Qualities.Helper.Convert<double>(dim1, Meter, _displayQuality);
                dim2 = LorsaRa.Common.Qualities.Helper.Convert<double>(dim2, Meter, _displayQuality);
                dim3 = LorsaRa.Common.Qualities.Helper.Convert<double>(dim3, Meter, _displayQuality);
            }

            // With no format, 1.5, 2 and 0.75 give "1.5 x 2 x 0.75" plus a space and the shortcut.
            string format = NumberFormat.GetValue(Metadata, owner, null);

            string shortcut = _displayQuality == null ? Meter.Shortcut : _displayQuality.Shortcut;

            if (string.IsNullOrEmpty(format) )
                value = string.Format("{0} x {1} x {2} {3}", dim1, dim2, dim3, shortcut);
            else
                value = string.Format("{0} x {1} x {2} {3}", dim1.ToString(format), dim2.ToString(format), dim3.ToString(format), shortcut);
            
            return true;
        }
        protected override void SetValue(object owner, object value)
        {
            // The text is derived from three other properties, so it cannot be written back.
            throw new System.NotSupportedException();
        }
        protected override System.Type GetValueType(object owner)
        {
            // The reported type is string, not the DynamicProperties type given to the base
            // constructor.
            return typeof(string);
        }
        #endregion
    }
}
