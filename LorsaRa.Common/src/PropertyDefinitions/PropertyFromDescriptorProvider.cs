/*
 * PropertyProvider that lists an item's System.ComponentModel property descriptors and converts
 * each to an IProperty. With an OwnerType set, items must be of that type, and the type's
 * descriptors are read once and cached. Without one, descriptors are read from each item, using
 * custom type descriptors only if allowed. Conversion goes through the DescriptorToProperty hook
 * when set, otherwise through PropertyWithDescriptor. The generic subclass fixes the owner type to
 * T and disables custom type descriptors.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

using LorsaRa.Common.Collections;

namespace LorsaRa.Common.PropertyDefinitions
{
    public class PropertyFromDescriptorProvider : PropertyProvider
    {
        private PropertyDescriptorCollection _ownerTypeDescriptors;

        public PropertyFromDescriptorProvider(bool allowCustomTypeDescriptor = true, Type ownerType = null)
        {
            this.AllowCustomTypeDescriptor = allowCustomTypeDescriptor;
            this.OwnerType = ownerType;
        }

        public Type OwnerType { get; private set; }

        public PropertyDescriptorCollection OwnerTypeDescriptors
        {
            get
            {
                // OwnerType has a private setter, so the cached collection cannot go stale. With
                // no OwnerType, this returns null.
                if (OwnerType != null && _ownerTypeDescriptors == null)
                    _ownerTypeDescriptors = TypeDescriptor.GetProperties(OwnerType);
                return _ownerTypeDescriptors;
            }
        }

        public bool AllowCustomTypeDescriptor { get; private set; }

        /// <summary>
        /// For customized property of <see cref="PropertyDescriptor"/>.
        /// </summary>
        public Func<PropertyDescriptor, IProperty> DescriptorToProperty { get; set; }

        #region PropertyProvider

        protected override bool DoIsValid(object item)
        {
            // A null OwnerType accepts any item; PropertyProvider.IsValid has already rejected
            // null.
            return OwnerType == null || TypeHelper.IsOfType(item, OwnerType);
        }

        protected override void DoPropertiesOf(object item, List<IProperty> properties)
        {
            properties.Add(DescriptorsOf(item).Select(d => ToProperty(d)));
        }

        #endregion

        public virtual IEnumerable<PropertyDescriptor> DescriptorsOf(object item)
        {
            // The second argument of TypeDescriptor.GetProperties means "skip custom type
            // descriptors", hence the negation. With OwnerType set, the item's own descriptors are
            // never consulted.
            return (OwnerType != null ? OwnerTypeDescriptors : TypeDescriptor.GetProperties(item, !AllowCustomTypeDescriptor)).Cast<PropertyDescriptor>();
        }

        public virtual IProperty ToProperty(PropertyDescriptor descriptor)
        {
            IProperty result;
            // The hook may return null. PropertyProvider.PropertiesOf removes null entries, so a
            // null here drops that descriptor.
            if (DescriptorToProperty != null)
                result = DescriptorToProperty(descriptor);
            else
                result = ToPropertyWithDescriptor(descriptor);
            return result;
        }

        public PropertyWithDescriptor ToPropertyWithDescriptor(PropertyDescriptor descriptor)
        {
            // Properties keep the given descriptor only when the owner type is fixed. Otherwise
            // they look the name up again on each owner instance.
            return new PropertyWithDescriptor(descriptor, OwnerType != null, AllowCustomTypeDescriptor);
        }

        /// <summary>
        /// No owner type, with custom type descriptors allowed.
        /// </summary>
        public static readonly PropertyFromDescriptorProvider Instance = new PropertyFromDescriptorProvider();
    }

    public class PropertyFromDescriptorProvider<T> : PropertyFromDescriptorProvider
    {
        public PropertyFromDescriptorProvider()
            : base(false, typeof(T))
        {
        }

        /// <summary>
        /// `new` hides the base Instance, so PropertyFromDescriptorProvider&lt;T&gt;.Instance is
        /// typed to the generic provider.
        /// </summary>
        public new static readonly PropertyFromDescriptorProvider<T> Instance = new PropertyFromDescriptorProvider<T>();
    }
}
