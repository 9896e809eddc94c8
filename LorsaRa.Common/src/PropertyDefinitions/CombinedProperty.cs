using System;
using System.Globalization;
using System.Text;
using LorsaRa.Common.Qualities;

namespace LorsaRa.Common.PropertyDefinitions
{
    /// <summary>
    /// Represents a custom property, which combines the property values of one or more
    /// <see cref="IProperty"/>s.
    /// </summary>
    public class CombinedProperty : Property
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="CombinedProperty"/> class.
        /// </summary>
        /// <param name="name">The name of the property.</param>
        /// <param name="separator">The string to separate one <see cref="IProperty"/> value from another.
        /// Can be <see langword="null"/>.</param>
        /// <param name="properties">The array of <see cref="IProperty"/>s to be combined.
        /// Cannot be <see langword="null"/> and need to contain at least one <see cref="IProperty"/>.</param>
        /// <exception cref="ArgumentNullException"><paramref name="name" /> or <paramref name="properties"/> is <see langword="null" />.</exception>
        /// <exception cref="ArgumentException"><paramref name="properties" /> contains no <see cref="IProperty"/> or <paramref name="name" /> is an empty string.</exception>
        public CombinedProperty(string name, string separator, params IProperty[] properties)
            : base(name, null, typeof(object), new MetadataCollection())
        {
            // At least one property is required, because GetValue reads the quality metadata from
            // Properties[0].
            ValidationHelper.ValidateNonNullOrEmptyArgument(properties, "properties");

            Properties = properties;

            Separator = separator;
        }

        /// <summary>
        /// Gets the <see cref="IProperty"/>s whose values to be combined.
        /// </summary>
        /// <value>The <see cref="IProperty"/>s.</value>
        public IProperty[] Properties { get; }

        /// <summary>
        /// Gets or sets the string to separate one <see cref="IProperty"/> value from another.
        /// </summary>
        /// <value>The separator.</value>
        public string Separator { get; set; }

        /// <summary>
        /// Gets the default value of this property, which is returned when the property of
        /// an object was <see langword="null"/>.
        /// </summary>
        /// <param name="owner">The object which holds this property.
        /// Cannot be <see langword="null"/>.</param>
        /// <returns>The value, which should be returned of the property has no value in owner.</returns>
        /// <exception cref="ArgumentNullException"><paramref name="owner"/> is <see langword="null" />.</exception>
        protected override object GetDefaultValue(object owner)
        {
            return null;
        }

        /// <summary>
        /// Determines whether this property is read only in the specified object.
        /// </summary>
        /// <param name="owner">The object owning this property.
        /// Cannot be <see langword="null"/>.</param>
        /// <returns><see langword="true"/> if this property is read only; otherwise <see langword="false" />.</returns>
        /// <exception cref="ArgumentNullException"><paramref name="owner"/> is <see langword="null" />.</exception>
        protected override bool GetIsReadOnly(object owner)
        {
            return true;
        }

        /// <summary>
        /// Gets the value of this property in a specific object.
        /// </summary>
        /// <param name="owner">The object which has this property.
        /// Cannot be <see langword="null"/>.</param>
        /// <param name="value">If successful the value of this property,
        /// otherwise <see langword="null"/>.</param>
        /// <param name="throwExceptionIfNotFound">If set to <see langword="true" /> and the <paramref name="owner"/>
        /// has no value, an exception is thrown; otherwise the <see cref="Property.DefaultValue" />
        /// is assigned to the <paramref name="value" />.</param>
        /// <returns><see langword="true" />, if getting the value was successful; otherwise <see langword="false" />.</returns>
        /// <exception cref="ArgumentNullException"><paramref name="owner"/> is <see langword="null" />.</exception>
        /// <exception cref="ArgumentException"><paramref name="owner"/> is not valid or the value was not found (<paramref name="throwExceptionIfNotFound"/> was <see langword="true" />).</exception>
        protected override bool GetValue(object owner, out object value, bool throwExceptionIfNotFound)
        {
            if (owner == null)
            {
                value = null;

                return false;
            }

            object[] propVal = new object[Properties.Length];

            // The quality and display quality of the first property are applied to every property.
            IQuality quality = LorsaRa.Common.Metadata.Quality[Properties[0].Metadata];
            IQuality displayQuality = LorsaRa.Common.Metadata.DisplayQuality[Properties[0].Metadata];

            // Conversion happens only when both qualities are present. Otherwise the raw values
            // are used.
            if (quality != null && displayQuality != null)
            {
                for (int i = 0; i < Properties.Length; i++)
                {
                    object objVal = Properties[i][owner];

                    // Only double values are converted; every other type passes through unchanged.
                    if (objVal is double)
                        propVal[i] = Qualities.Helper.Convert((double)objVal, quality, displayQuality);
                    else
                        propVal[i] = objVal;
                }
            }
            else
            {
                for (int i = 0; i < Properties.Length; i++)
                {
                    propVal[i] = Properties[i][owner];
                }
            }

            // combine property values
            string format = LorsaRa.Common.Metadata.NumberFormat.GetValue(Metadata, owner, null);
            // The display quality's shortcut takes precedence over the quality's. With neither
            // set, no unit is appended.
            string unit = string.Empty;
            if (displayQuality != null)
                unit = displayQuality.Shortcut;
            else if (quality != null)
                unit = quality.Shortcut;
            StringBuilder builder = new StringBuilder();
            for (int i = 0; i < propVal.Length; i++)
            {
                string val = null;
                // The format string is applied only to IFormattable values, using the current
                // culture.
                if (string.IsNullOrEmpty(format) || !(propVal[i] is IFormattable))
                    val = propVal[i]?.ToString();
                else
                    val = (propVal[i] as IFormattable).ToString(format, CultureInfo.CurrentCulture);

                // Null values are skipped entirely. A separator is added only after a value that
                // is not the last, so a trailing null can leave a separator at the end. Example:
                // values 1, 2, null with separator "x" give "1x2x".
                if (val != null)
                {
                    builder.Append(val);
                    if (i < propVal.Length - 1 && !string.IsNullOrEmpty(Separator))
                        builder.Append(Separator);
                }
            }

            // The unit is written once after all values, e.g. "3 x 4 m".
            if (!string.IsNullOrEmpty(unit))
            {
                builder.Append(" ");
                builder.Append(unit);
            }

            // The result is always a string, which matches GetValueType.
            value = builder.ToString();

            return true;
        }

        /// <summary>
        /// Gets the type of the value.
        /// </summary>
        /// <param name="owner">The owner.</param>
        /// <returns>The type of the value.</returns>
        protected override Type GetValueType(object owner)
        {
            return typeof(string);
        }

        /// <summary>
        /// Assigns a new value for this property to a specific object.
        /// </summary>
        /// <param name="owner">The object which has this property.
        /// Cannot be <see langword="null"/>.</param>
        /// <param name="value">The new value for the property.</param>
        /// <exception cref="NotSupportedException">The property is read-only.</exception>
        protected override void SetValue(object owner, object value)
        {
            throw new NotSupportedException();
        }
    }
}
