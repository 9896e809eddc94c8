/*
 * Keeps a list of children that each point back to one owner. Items passed to the constructors and
 * items added later get their parent set to the owner; removed items that still point at the owner
 * have it cleared. Clone copies the items into a new list built by the overridable Create and
 * points them at a new parent. The single-type-argument variant covers trees where parent and
 * child share a type.
 */
using System;
using System.Collections.Generic;

namespace LorsaRa.Common.Collections
{
    public class ParentChildrenList<T, P> : NotifyChangeList<T> where T : IParentWritable<P> where P : class
    {
        public ParentChildrenList(P parent, List<T> items) : base(items, true) {
            Parent = parent;
            // Items supplied at construction are attached here, because the base does not route
            // them through OnItemContainmentChanged.
            foreach(var item in items) {
                item.SetParent(parent);
            }
        }
        public ParentChildrenList(P parent, params T[] items) : base(items, true) {
            Parent = parent;
            foreach(var item in items) {
                item.SetParent(parent);
            }
        }
        public ParentChildrenList(P parent, int capacity) : base(capacity, true) {
            Parent = parent;
        }
        public ParentChildrenList(P parent) : this(parent, 0) { }

        /// <summary>
        /// Computed once per closed generic type: true for value types or types that implement
        /// ICloneable; Clone throws when it is false.
        /// </summary>
        public static readonly bool TIsCloneable
            = typeof(T).IsValueType || typeof(T).GetInterface(typeof(ICloneable).FullName) != null;

        public P Parent {
            get { return _parent; }
            private set {
                // Parent can never be null; every constructor sets it through this check.
                ValidationHelper.ValidateNonNullArgument(value, "Parent");
                _parent = value;
            }
        }
        public ParentChildrenList<T, P> Clone(P parent) {
            if (!TIsCloneable) {
                throw new NotSupportedException(string.Format(
                    "{0} is neither value type nor ICloneable.", typeof(T).FullName));
            }
            var clone = Create(parent, Count);
            Helper.CopyTo(this, clone, true);
            // Each copied item is pointed at the new parent, not the one it was copied from.
            foreach(var item in clone) {
                item.SetParent(parent, false);
            }
            return clone;
        }
        /// <summary>
        /// Subclasses override this so that Clone returns their own type, as the
        /// single-type-argument variant does.
        /// </summary>
        protected virtual ParentChildrenList<T, P> Create(P parent, int capacity) {
            return new ParentChildrenList<T, P>(parent, capacity);
        }

        protected override void OnItemContainmentChanged(int index, T item, bool added)
        {
            // The parent is set before the base notifies, so handlers already see the new parent.
            if (added) {
                item.SetParent(_parent);
            }
            base.OnItemContainmentChanged(index, item, added);
            if (!added) {
                // Clearing happens only if the item still points at this owner, so an item that
                // has already moved to another list keeps its new parent.
                if (ReferenceEquals(item.Parent, _parent)) {
                    item.SetParent(default(P), false);
                }
            }
        }

        private P _parent;
    }

    public class ParentChildrenList<T> : ParentChildrenList<T, T> where T : class, IParentWritable<T>
    {
        public ParentChildrenList(T parent, List<T> items) : base(parent, items) { }
        public ParentChildrenList(T parent, params T[] items) : base(parent, items) { }
        public ParentChildrenList(T parent, int capacity) : base(parent, capacity) { }
        public ParentChildrenList(T parent) : base(parent) { }

        protected override ParentChildrenList<T, T> Create(T parent, int capacity) {
            return new ParentChildrenList<T>(parent, capacity);
        }
    }
}
