using LorsaRa.Common;
using System;
using System.Collections.Generic;
using System.Globalization;

namespace LorsaRa.Common.Collections
{
    /// <summary>
    /// Class of value independent on cultures.
    /// </summary>
    public class InvariantValue<T>
        : XML.ISerializable, IMultiCulture<T>
    {
        /// <summary>
		/// Create this instance.
        /// </summary>
        /// <param name="value">The initial value.</param>
        public InvariantValue(T value)
        {
            // The same value is returned for every culture; no per-culture values are stored.
            _value = value;
        }

        private T _value;
        /// <summary>
        /// Gets the value.
        /// </summary>
        public T Value
        {
            get { return _value; }
        }

        #region IValue
        /// <summary>
        /// Gets the value.
        /// </summary>
        public T Current
        {
            get { return _value; }
        }

        /// <summary>
        /// Gets the value.
        /// </summary>
        public T CurrentUI
        {
            get { return _value; }
        }

        /// <summary>
        /// Gets the value.
        /// </summary>
        public T Invariant
        {
            get { return _value; }
        }

        /// <summary>
        /// Gets always false.
        /// </summary>
        public bool IsEmpty
        {
            // This reports false even when the value is null or default.
            get { return false; }
        }
        #endregion

        #region IMultiCulture
        /// <summary>
        /// Invariant culture.
        /// </summary>
        public CultureInfo[] Cultures
        {
            get
            {
                // A new array is built on each call, so callers may change it without affecting
                // this instance.
                return new CultureInfo[] { CultureInfo.InvariantCulture };
            }
        }

        /// <summary>
        /// Returns always value in invariant culture.
        /// </summary>
        /// <param name="index">Culture.</param>
        object IIndexer<CultureInfo>.this[CultureInfo index]
        {
            // The culture argument is ignored.
            get { return _value; }
        }

        /// <summary>
        /// Returns always value in invariant culture.
        /// </summary>
        /// <param name="index">Culture.</param>
        /// <param name="defaultValue">Default value.</param>
        public object this[CultureInfo index, object defaultValue]
        {
            // The culture and default value are ignored; the stored value is returned even when it
            // is null.
            get { return _value; }
        }

        /// <summary>
        /// Returns always value in invariant culture.
        /// </summary>
        /// <param name="index">Culture.</param>
        public T this[CultureInfo index]
        {
            get { return _value; }
        }

        /// <summary>
        /// Returns always value in invariant culture.
        /// </summary>
        /// <param name="index">Culture.</param>
        /// <param name="defaultValue">Default value.</param>
        public T this[CultureInfo index, T defaultValue]
        {
            get { return _value; }
        }

        /// <summary>
        /// Check whether is invariant culture.
        /// </summary>
        /// <returns>True if culture is <see cref="CultureInfo.InvariantCulture"/>.</returns>
        /// <param name="culture">Culture.</param>
        public bool Contains(CultureInfo culture)
        {
            // Only the InvariantCulture instance matches; every other culture returns false.
            return culture == CultureInfo.InvariantCulture;
        }

        /// <summary>
        /// Returns always value in invariant culture.
        /// </summary>
        /// <param name="defaultValue">Default value.</param>
        public T GetValue(T defaultValue)
        {
            // The defaultValue argument is never returned, even when the stored value is null.
            return _value;
        }
        #endregion

        #region Object
        /// <summary>
        /// Returns a <see cref="System.String" /> that represents this instance.
        /// </summary>
        public override string ToString()
        {
            // A default value gives an empty string, so both 0 and null print as empty text.
            if (!EqualityComparer<T>.Default.Equals(_value, default(T)))
                return _value.ToString();
            return string.Empty;
        }


        /// <summary>
        /// Returns a hash code for this instance.
        /// </summary>
        public override int GetHashCode()
        {
            if (_value == null)
                return base.GetHashCode();
            return _value.GetHashCode();
        }

        /// <summary>
        /// Determines whether the specified <see cref="object" /> is equal to this instance.
        /// </summary>
        /// <param name="obj">The <see cref="System.Object" /> to compare with this instance.</param>
        public override bool Equals(object obj)
        {
            InvariantValue<T> v = obj as InvariantValue<T>;
            if (v == null)
                return false;
            return EqualityComparer<T>.Default.Equals(_value, v._value);
        }
        #endregion

        #region ICloneable
        /// <summary>
        /// Since value is immutable it returns this.
        /// </summary>
        /// <returns>This.</returns>
        public object Clone()
        {
            // The value is read-only after construction, so sharing the instance is enough.
            return this;
        }
        #endregion

        /// <summary>
        /// Serialize this instance by the specified data.
        /// </summary>
        /// <param name="data">Serialization data.</param>
        public void Serialize(XML.ISerializationData data)
        {
            data.Add(_value, "Value", XML.SerializationType.Unknown);
        }

        /// <summary>
        /// Activator of <see cref="InvariantValue{T}"/>.
        /// </summary>
        public class Activator : XML.IObjectActivator
        {
            /// <summary>
            /// All state comes through the constructor, so FillProperties is never needed.
            /// </summary>
            public bool CanFillProperties { get { return false; } }

            public object CreateObject(XML.IDeserializationData data)
            {
                // A missing "Value" property deserializes as default(T).
                return new InvariantValue<T>(data.GetPropertyValue<T>("Value", default(T)));
            }

            public void FillProperties(XML.IDeserializationData data, object item)
            {
                throw new NotSupportedException();
            }
        }
    }
}
