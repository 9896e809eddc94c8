/*
 * A Property that reads and writes values through a System.ComponentModel PropertyDescriptor. In
 * type mode, one descriptor is supplied or resolved by name from OwnerType, and then cached. For
 * interfaces, types listed by TypeHelper.Types are searched when the interface itself lacks the
 * name. Otherwise the descriptor is looked up by name on each owner instance, through custom type
 * descriptors only if allowed. Failed lookups throw NotSupportedException in type mode and
 * ArgumentException per owner.
 */
using System;
using System.ComponentModel;

using LorsaRa.Common.XML;

namespace LorsaRa.Common.PropertyDefinitions
{
    public class PropertyWithDescriptor : PropertyWithDescriptorBase
    {
        private PropertyDescriptor _descriptorFromType;

        private bool _allowDescriptorFromType, _allowCustomTypeDescriptor;

        public PropertyWithDescriptor(string name, Type ownerType, bool allowDescriptorFromType, bool allowCustomTypeDescriptor, MetadataCollection metadata)
            : base(name, ownerType, metadata)
        {
            _allowDescriptorFromType = allowDescriptorFromType;
            _allowCustomTypeDescriptor = allowCustomTypeDescriptor;
        }

        /// <summary>
        /// The descriptor's ComponentType becomes the owner type. The descriptor is kept only in
        /// type mode; otherwise it is ignored and lookups run per owner. A null metadata is
        /// replaced because the base constructors reject null.
        /// </summary>
        public PropertyWithDescriptor(PropertyDescriptor descriptor, bool allowDescriptorFromType = true, bool allowCustomTypeDescriptor = false, MetadataCollection metadata = null)
            : this(descriptor.Name, descriptor.ComponentType, allowDescriptorFromType, allowCustomTypeDescriptor, metadata ?? new MetadataCollection())
        {
            if (allowDescriptorFromType)
                _descriptorFromType = descriptor;
        }

        public PropertyDescriptor DescriptorFromType
        {
            get
            {
                // Resolved on first access. In per-owner mode SetDescriptorFromType returns early,
                // so this stays null.
                if (_descriptorFromType == null)
                    SetDescriptorFromType();
                return _descriptorFromType;
            }
        }

        public bool AllowDescriptorFromType { get { return _allowDescriptorFromType; } }

        public bool AllowCustomTypeDescriptor { get { return _allowCustomTypeDescriptor; } }

        #region PropertyWithDescriptorBase

        protected override PropertyDescriptor DoGetDescriptor(object owner)
        {
            if (this.AllowDescriptorFromType)
                return this.DescriptorFromType;
            else
            {
                // The noCustomTypeDesc flag is negated from AllowCustomTypeDescriptor. The name
                // indexer matches case-sensitively and returns null when the name is absent.
                var result = TypeDescriptor.GetProperties(owner, !AllowCustomTypeDescriptor)[Name];
                if (result == null)
                    throw new ArgumentException(owner + " does not a have property with name " + Name + ".", nameof(owner));
                return result;
            }
        }

        #endregion

        protected void SetDescriptorFromType()
        {
            if (!this.AllowDescriptorFromType)
                return;
            _descriptorFromType = TypeDescriptor.GetProperties(OwnerType)[Name];
            // TypeDescriptor.GetProperties on an interface does not include members of the
            // interfaces it extends, so those types are searched next.
            if (TypeHelper.IsNull(_descriptorFromType))
            {
                if (OwnerType.IsInterface)
                {
                    foreach (var type in TypeHelper.Types(OwnerType, true, true, true))
                    {
                        _descriptorFromType = TypeDescriptor.GetProperties(type)[Name];
                        if (!TypeHelper.IsNull(_descriptorFromType))
                            return;
                    }
                }
                // _descriptorFromType stays null, so the next DescriptorFromType access retries
                // the lookup and throws again.
                throw new NotSupportedException(OwnerType.FullName + " does not a have property with name " + Name + ".");
            }
        }
    }
}
