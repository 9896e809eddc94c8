/*
 * Produces a string for a culture by formatting a fixed list of values with a format that can
 * itself vary by culture. With no format, DefaultFormat is used as the pattern. GetValue always
 * reports success, so the default value and the not-found flag passed in by the base class never
 * come into play. Serialization writes Format and Values, and the Activator rebuilds the formatter
 * from those two entries.
 */
using System;
using System.Globalization;
using LorsaRa.Common.XML;

namespace LorsaRa.Common.Collections
{
    public class ValueFormatter : MultiCultureBase<string>
    {
        public ValueFormatter(IMultiCulture<string> format, params object[] values)
        {
            // Values must be non-null and non-empty, while format may be null.
            ValidationHelper.ValidateNonNullOrEmptyArgument(values, "Values");
            _format = format;
            _values = values;
        }

        public IMultiCulture<string> Format {
            get { return _format; }
        }
        public object[] Values {
            get { return _values; }
        }

        public override void Serialize(ISerializationData data)
        {
            data.Add(_format, "Format", SerializationType.Unknown);
            data.AddArray(_values, "Values", false, SerializationType.Unknown);
        }

        protected override bool GetValue(CultureInfo culture, string defaultValue,
            bool throwExceptionIfNotFound, out string value)
        {
            if (Format == null) {
                // With no format, the single-placeholder DefaultFormat is used as the pattern.
                value = Helper.MultiCultureFormat(DefaultFormat, culture, Values);
            } else {
                // The format is resolved per culture and applied to the same values.
                value = Helper.Format(Format, culture, Values);
            }
            // Success is reported even if formatting produced nothing useful, so defaultValue and
            // throwExceptionIfNotFound are ignored.
            return true;
        }

        #region IObjectActivator

        public class Activator : IObjectActivator
        {
            public bool CanFillProperties {
                get { return false; }
            }
            public object CreateObject(IDeserializationData data) {
                return new ValueFormatter(
                    data.GetPropertyValue("Format") as IMultiCulture<string>,
                    data.GetPropertyValue("Values") as object[]);
            }
            public void FillProperties(IDeserializationData data, object item) {
                throw new NotImplementedException();
            }
        }

        #endregion
            
        #region Default Values

        public static readonly string
            DefaultFormat = "{0}";

        #endregion

        private object[] _values;
        private IMultiCulture<string> _format;
    }
}
