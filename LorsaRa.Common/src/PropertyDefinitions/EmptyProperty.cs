using System;

namespace LorsaRa.Common.PropertyDefinitions
{
    /// <summary>
    /// Represents a property with empty content.
    /// </summary>
    public class EmptyProperty : PropertyBase
    {
        /// <summary>
        /// Gets the instance of the <see cref="EmptyProperty"/> class.
        /// </summary>
        public static readonly EmptyProperty Instance = new EmptyProperty();

        /// <summary>
        /// Initializes a new instance of the <see cref="EmptyProperty"/> class.
        /// </summary>
        /// <param name="propertyName">Name of the property.</param>
        public EmptyProperty(string propertyName)
            : base(new MetadataCollection(), propertyName, null)
        {
            // The name metadata is set to an empty string, so the property displays blank while
            // its id remains the constructor's name.
            LorsaRa.Common.Metadata.Name[this.Metadata] = "";
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="EmptyProperty"/> class.
        /// </summary>
        public EmptyProperty()
            : this("EmptyProperty")
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="EmptyProperty"/> class.
        /// </summary>
        /// <param name="metadata">The metadata.</param>
        public EmptyProperty(MetadataCollection metadata)
            : base(metadata, "EmptyProperty", null)
        {
        }

        /// <summary>
        /// Determines whether an object is valid for this property.
        /// </summary>
        /// <param name="owner">The owner.</param>
        /// <returns>
        ///   Always <see langword="true" />.
        /// </returns>
        public override bool IsValidOwner(object owner)
        {
            // Any owner is accepted, null included, so the property can be placed anywhere.
            return true;
        }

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
        /// Gets the type of the owner.
        /// </summary>
        /// <returns>The type of the owner.</returns>
        protected override Type GetOwnerType()
        {
            // No owner type is used, because every owner is valid.
            return null;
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
            // Reports success with a null value, so lookups never fail and never fall back to a
            // default.
            value = null;

            return true;
        }

        /// <summary>
        /// Gets the type of the value.
        /// </summary>
        /// <param name="owner">The owner.</param>
        /// <returns>The type of the value.</returns>
        protected override Type GetValueType(object owner)
        {
            return typeof(object);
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

        /// <summary>
        /// Gets the id of this property.
        /// </summary>
        /// <returns>The id of this property.</returns>
        protected override string GetId()
        {
            // The id is the name passed in, so EmptyProperty instances with the same name share an
            // id.
            return Name;
        }
    }
}
