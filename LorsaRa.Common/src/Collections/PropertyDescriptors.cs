/*
 * Extends a property descriptor collection with a fallback lookup. Find first searches the
 * descriptors it already holds, then asks the finder delegate, passing the owner. When the
 * collection is writable it stores any descriptor found, so later lookups for that name hit the
 * stored copy. The owner is held only through a weak reference, so this collection does not keep
 * it alive.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Reflection;

namespace LorsaRa.Common.Collections
{
    public class PropertyDescriptors<T> : PropertyDescriptorCollection where T : class
    {
        public PropertyDescriptors(T owner, Func<T, string, bool, PropertyDescriptor> finder,
            PropertyDescriptor[] properties, bool readOnly = false)
            : base(properties, readOnly)
        {
            ValidationHelper.ValidateNonNullArgument(owner, "owner");
            ValidationHelper.ValidateNonNullArgument(finder, "finder");
            _owner = new WeakReference<T>(owner);
            _finder = finder;
        }
        /// <summary>
        /// The initial descriptors come from TypeDescriptor.GetProperties on the owner, filtered by
        /// attributes; true bypasses the owner's custom type descriptor.
        /// </summary>
        public PropertyDescriptors(T owner, Func<T, string, bool, PropertyDescriptor> finder,
            Attribute[] attributes = null, bool readOnly = false)
            : this(owner, finder, TypeDescriptor.GetProperties(owner, attributes, true)
                .Cast<PropertyDescriptor>().ToArray(), readOnly) { }

        public T Owner {
            get {
                T owner;
                // Gives null once the owner has been collected, and Find then hands that null to
                // the finder.
                return _owner.TryGetTarget(out owner) ? owner : null;
            }
        }
        public Func<T, string, bool, PropertyDescriptor> Finder {
            get { return _finder; }
        }

        public override PropertyDescriptor Find(string name, bool ignoreCase)
        {
            var prop = base.Find(name, ignoreCase);
            if (prop == null) {
                prop = Finder(Owner, name, ignoreCase);
                // A read-only collection still returns the found descriptor but does not store it,
                // so the finder runs again on the next lookup of that name.
                if (prop != null && !((IList)this).IsReadOnly) {
                    Add(prop);
                }
            }
            return prop;
        }
        
        private
            WeakReference<T> _owner;
        private
            Func<T, string, bool, PropertyDescriptor> _finder;
    }
}
