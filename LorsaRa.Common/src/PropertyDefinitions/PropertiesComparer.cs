/*
 * Abstract base for property comparers that can carry an owner object and a context string for
 * metadata lookups. A configured comparer, such as a shared Instance, can be bound to a specific
 * owner through ShallowClone without touching the original. The owner is held weakly, and the
 * non-generic Compare forwards to the typed one.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using LorsaRa.Common.Collections;
using LorsaRa.Common.XML;

namespace LorsaRa.Common.PropertyDefinitions
{
    public abstract class PropertiesComparer : IComparer<IProperty>, IComparer
    {
        /// <summary>
        /// Held weakly so that a cached comparer does not keep the owner alive. Owner returns null
        /// once the owner is collected or if it was never set.
        /// </summary>
        private WeakReference _owner;
        private string _context;

        #region IComparer<T>

        public abstract int Compare(IProperty x, IProperty y);

        #endregion

        public object Owner
        {
            get
            {
                if (this._owner != null)
                    return this._owner.Target;
                else
                    return null;
            }
        }

        public string Context
        {
            get { return this._context; }
        }

        public PropertiesComparer ShallowClone(object owner, string context)
        {
            // MemberwiseClone copies reference fields, so a subclass's index maps are shared with
            // the original, and edits through either show in both.
            var result = MemberwiseClone() as PropertiesComparer;
            // A null owner keeps the original's weak reference, while the context is always
            // overwritten, even with null.
            if (owner != null)
                result._owner = new WeakReference(owner);
            result._context = context;
            return result;
        }

        #region IComparer

        public int Compare(object x, object y)
        {
            // Arguments that are not IProperty arrive as null in the typed Compare.
            return Compare(x as IProperty, y as IProperty);
        }

        #endregion
    }
}
