/*
 * A property whose value is the owner object itself. Every object is a valid owner, the value type
 * is the owner's runtime type, and the property is read-only, so writes throw. Serialization
 * writes nothing, and the nested Activator rebuilds a fresh instance because the fixed name and
 * empty metadata are the only state.
 */
using System;

using LorsaRa.Common.XML;

namespace LorsaRa.Common.PropertyDefinitions
{
    public class Owner : PropertyBase, ISerializable
    {
        /// <summary>
        /// It does not support validation.
        /// </summary>
        public Owner()
            : base(new MetadataCollection(), "Owner", null)
        {
        }

        #region PropertyBase

        /// <summary>
        /// Overrides the OwnerType check, so ValidateOwner never rejects an owner, including null.
        /// </summary>
        public override bool IsValidOwner(object owner) => true;

        #endregion

        #region ISerializable

        /// <summary>
        /// Nothing is written, because a new Owner() carries everything this property holds.
        /// </summary>
        public void Serialize(ISerializationData data)
        {
        }

        public class Activator : IObjectActivator
        {
            /// <summary>
            /// FillProperties throws, so this reports false and all construction happens in
            /// CreateObject.
            /// </summary>
            public bool CanFillProperties { get { return false; } }

            public object CreateObject(IDeserializationData data)
            {
                return new Owner();
            }

            public void FillProperties(IDeserializationData data, object item)
            {
                throw new NotSupportedException();
            }
        }

        #endregion

        #region ...

        protected override Type GetOwnerType() => typeof(object);

        /// <summary>
        /// A null owner makes this throw. ValueTypeSafe catches that and returns its default.
        /// </summary>
        protected override Type GetValueType(object owner) => owner.GetType();

        protected override bool GetIsReadOnly(object owner) => true;

        /// <summary>
        /// The indexers return the owner. Helper.TryGetValue, however, passes the owner as its miss
        /// sentinel and so reports false for this property.
        /// </summary>
        protected override bool GetValue(object owner, out object value, bool throwExceptionIfNotFound)
        {
            value = owner;
            return true;
        }

        protected override object GetDefaultValue(object owner) => owner;

        protected override void SetValue(object owner, object value)
        {
            throw new NotSupportedException();
        }

        #endregion
    }
}
