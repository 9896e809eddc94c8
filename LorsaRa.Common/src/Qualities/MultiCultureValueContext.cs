using System;
using LorsaRa.Common.Collections;
using LorsaRa.Common.Contexts;
using LorsaRa.Common.XML;

namespace LorsaRa.Common.Qualities
{
    /// <summary>
    /// A context that implements IValueContext and IMultiCulture.
    /// MultiCultureName and MultiCultureShortcut are used as Name and MultiCultureShortcut is used as
    /// Shortcut at runtime. So, they go in that accordingly.
    /// </summary>
    /// <typeparam name="T">The type of the value.</typeparam>
    public class MultiCultureValueContext<T>
        : MultiCultureContextWithShortcut<Guid>
        , IValueContext<T>
    {
        /// <summary>
        /// Constructor.
        /// </summary>
		/// <param name="value">The optional contained value.</param>
        /// <param name="id">The id.</param>
        /// <param name="name">The optional Multi culture name.</param>
        /// <param name="shortcut">The required Multi culture shortcut.</param>
		public MultiCultureValueContext(T value, Guid id, IMultiCulture<string> name, IMultiCulture<string> shortcut)
            : base(id, name, shortcut)
        {
			// The value is stored as given, with no validation.
			_value = value;
        }

        /// <summary>
        /// The optional contained value.
        /// </summary>
        public T Value { get { return _value; } }

        /// <summary>
        /// Returns Value of this object.
        /// </summary>
        /// <param name="defaultValue">Default value; not used.</param>
        /// <returns>Value of this object.</returns>
        public T GetValue(T defaultValue)
        {
            // The default is ignored; the stored value is always returned.
            return Value;
        }

        /// <summary>
        /// Serialize.
        /// </summary>
        /// <param name="data">Serialization data.</param>
        public override void Serialize(ISerializationData data)
        {
            base.Serialize(data);
            // This key must match the "Value" read in the Activator.
            data.Add(_value, "Value");
        }

        #region Private Fields

        T _value;

        #endregion

        #region Activator

        /// <summary>
        /// Activator.
        /// </summary>
        public new class Activator
            : MultiCultureContextWithShortcut<Guid>.Activator
        {
            /// <summary>
            /// Create a new object by deserialized data.
            /// </summary>
            /// <param name="data">Deserialized data.</param>
            /// <returns>The created object.</returns>
            public override object CreateObject(IDeserializationData data)
            {
                // The property keys must match those written by Serialize and its base, and the
                // casts throw if the types differ.
                return new MultiCultureValueContext<T>
                    ((T)data.GetPropertyValue("Value")
                     , (Guid)data.GetPropertyValue("Id")
                     , (IMultiCulture<string>)data.GetPropertyValue("Name")
                     , (IMultiCulture<string>)data.GetPropertyValue("Shortcut"));
            }
        }

        #endregion
    }
}
