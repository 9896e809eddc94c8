using System;

namespace LorsaRa.Common.PropertyDefinitions
{
    /// <summary>
    /// Represents a custom property, which value is given via delegates.
    /// </summary>
    public class DelegateProperty : Property
    {
        private Func<object, Type> _getValueType;
        private Func<object, Tuple<bool, object>> _getValue;
        private Func<object, object> _getDefaultValue;
        private Action<object, object> _setValue;

        /// <summary>
        /// Initializes a new instance of the <see cref="DelegateProperty"/> class.
        /// </summary>
        /// <param name="name">The name of the property.</param>
        /// <param name="ownerType">Type of the owner.</param>
        /// <param name="getValueType">A callback used to get the value type of the property.</param>
        /// <param name="getValue">A callback used to get the value of this property in an object.</param>
        /// <param name="getDefaultValue">A callback used to get the value of the property, which is returned
        /// when the property of an object was <see langword="null"/>.</param>
        /// <param name="setValue">A callback used to assign a new value for this property to a specific object.
        /// Can be <see langword="null"/>, if the property is read-only.</param>
        /// <exception cref="ArgumentNullException">
        /// <para><paramref name="getValueType"/> is <see langword="null" />.</para>
        /// <para><paramref name="getValue"/> is <see langword="null" />.</para>
        /// <para><paramref name="getDefaultValue"/> is <see langword="null" />.</para>
        /// </exception>
        public DelegateProperty(string name, Type ownerType, Func<object, Type> getValueType, Func<object, Tuple<bool, object>> getValue, Func<object, object> getDefaultValue, Action<object, object> setValue = null)
            : base(name, null, ownerType, new MetadataCollection())
        {
            ValidationHelper.ValidateNonNullArgument(getValueType, "getValueType");
            ValidationHelper.ValidateNonNullArgument(getDefaultValue, "getDefaultValue");
            ValidationHelper.ValidateNonNullArgument(getValue, "getValue");

            _getValueType = getValueType;
            _getDefaultValue = getDefaultValue;
            _getValue = getValue;
            _setValue = setValue;
        }

        /// <summary>
        /// Creates a new instance of <see cref="DelegateProperty"/> class.
        /// </summary>
        /// <typeparam name="OwnerType">The type of the owner.</typeparam>
        /// <typeparam name="ValueType">The type of the value.</typeparam>
        /// <param name="name">The name of the property.</param>
        /// <param name="getValue">A callback used to get the value of this property in an object.</param>
        /// <returns>A new instance of <see cref="DelegateProperty"/> class.</returns>
        public static DelegateProperty Create<OwnerType, ValueType>(string name, Func<OwnerType, Tuple<bool, object>> getValue)
        {
            // Owners of another type yield a failed lookup instead of a cast exception. The
            // default value is default(ValueType), so it is null for reference types and zero for
            // numbers.
            return new DelegateProperty(name, typeof(OwnerType), (v) => typeof(ValueType), (owner) => ((owner is OwnerType) ? getValue((OwnerType)owner) : new Tuple<bool, object>(false, null)), (v) => default(ValueType));
        }

        /// <summary>
        /// Gets the type of the value.
        /// </summary>
        /// <param name="owner">The object owning this property.</param>
        /// <returns>The type of the value.</returns>
        protected override Type GetValueType(object owner)
        {
            return _getValueType(owner);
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
            // The property is writable only when a setter delegate was supplied.
            return _setValue == null;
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
            // The getter returns both success and value in one tuple. Item1 reports success and
            // Item2 holds the value, which is returned even on failure.
            Tuple<bool, object> val = _getValue(owner);

            // Throws only when the caller asked for it; otherwise a failure is reported through
            // the return value.
            if (!val.Item1 && throwExceptionIfNotFound)
                throw new ArgumentException(string.Format("Cant get value of property {1} from {0}.", owner, Name), "owner");

            value = val.Item2;

            return val.Item1;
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
            return _getDefaultValue(owner);
        }

        /// <summary>
        /// Assigns a new value for this property to a specific object.
        /// </summary>
        /// <param name="owner">The object which has this property.
        /// Cannot be <see langword="null"/>.</param>
        /// <param name="value">The new value for the property.</param>
        /// <exception cref="ArgumentNullException"><paramref name="owner"/> is <see langword="null" />.</exception>
        /// <exception cref="ArgumentException"><paramref name="owner"/> is not valid or the property is read-only.</exception>
        protected override void SetValue(object owner, object value)
        {
            _setValue(owner, value);
        }
    }
}
