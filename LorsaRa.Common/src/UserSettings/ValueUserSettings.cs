/*
 * Wraps one value of any type T as an id-keyed setting; Serialize writes the id and then the
 * value, and the nested Activator reads both back by the same property names.
 */
using LorsaRa.Common.XML;
using System;

namespace LorsaRa.Common.UserSettings
{
    public class ValueUserSettings<T> : UserSettingsBase
    {
        #region Constructors

        public ValueUserSettings(string id, T value) : base(id)
        {
            _value = value;
        }

        #endregion Constructors

        #region Properties

        public T Value => _value;

        #endregion Properties

        #region Public methods

        public override void Serialize(ISerializationData data)
        {
            base.Serialize(data);
            // The general Add leaves it to the serialization data to choose how T is stored.
            data.Add(_value, nameof(Value));
        }

        #endregion Public methods

        #region Private fields

        private T _value;

        public class Activator : UserSettingsBase.Activator
        {
            public override object CreateObject(IDeserializationData data)
            {
                // When T is a non-nullable value type, a missing stored value makes the cast
                // throw.
                return new ValueUserSettings<T>(
                    (string) data.GetPropertyValue(nameof(ValueUserSettings<T>.Id)),
                    (T) data.GetPropertyValue(nameof(ValueUserSettings<T>.Value)));
            }
        }

        #endregion Private fields
    }
}
