/*
 * Abstract Property that implements the value-type, read-only, read, default-value and write hooks
 * of PropertyBase by asking DoGetDescriptor for a PropertyDescriptor on every call. Subclasses
 * only decide how that descriptor is found.
 */
using System;
using System.ComponentModel;

namespace LorsaRa.Common.PropertyDefinitions
{
    public abstract class PropertyWithDescriptorBase : Property
    {
        public PropertyWithDescriptorBase(string name, Type ownerType, MetadataCollection metadata)
            : base(name, ownerType, metadata)
        {
        }

        public PropertyDescriptor GetDescriptor(object owner)
        {
            return DoGetDescriptor(owner);
        }

        protected abstract PropertyDescriptor DoGetDescriptor(object owner);

        #region PropertyBase

        protected override Type GetValueType(object owner)
        {
            return DoGetDescriptor(owner).PropertyType;
        }

        protected override bool GetIsReadOnly(object owner)
        {
            return DoGetDescriptor(owner).IsReadOnly;
        }

        /// <summary>
        /// Exceptions from both the descriptor lookup and the getter are caught. `throw;` rethrows
        /// with the original stack when requested. Otherwise the result is null and false, so the
        /// defaulting indexer also hides getter failures.
        /// </summary>
        protected override bool GetValue(object owner, out object value, bool throwExceptionIfNotFound)
        {
            try
            {
                var descriptor = DoGetDescriptor(owner);
                value = descriptor.GetValue(owner);
                return true;
            }
            catch
            {
                if (throwExceptionIfNotFound)
                    throw;
                value = default(object);
                return false;
            }
        }

        protected override object GetDefaultValue(object owner)
        {
            // Reads the descriptor's DefaultValueAttribute. Without one the result is null, even
            // for value-typed properties.
            var attribute = DoGetDescriptor(owner).Attributes[typeof(DefaultValueAttribute)] as DefaultValueAttribute;
            if (attribute != null)
                return attribute.Value;
            else
                return null;
        }

        protected override void SetValue(object owner, object value)
        {
            // PropertyBase's indexer checks IsReadOnly before reaching this, so the write goes
            // straight to the descriptor.
            DoGetDescriptor(owner).SetValue(owner, value);
        }

        #endregion
    }
}
