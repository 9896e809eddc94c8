/*
 * Keeps a change-notifying list together with a flag that says whether its items are in order.
 * Order calls the subclass's DoOrder with notifications suppressed, then raises a single reset and
 * sets the flag. Item edits and collection changes clear the flag unless they happen under
 * suppression or an overridable hook says they cannot affect order. By default removals leave the
 * flag set, because taking items out cannot break an existing order.
 */
using System;
using System.Collections.Generic;
using LorsaRa.Common.Events;

namespace LorsaRa.Common.Collections
{
    public abstract class OrderedListBase<T> : NotifyChangeList<T>
    {
        public OrderedListBase() { }
        public OrderedListBase(bool order, IList<T> items, bool itemsAreOrdered = false, bool notifyItemsSubchanges = true)
            : base(items as List<T>, notifyItemsSubchanges)
        {
            // When items is not a List<T>, the cast passed to the base gives null, so the elements
            // are copied in here instead.
            if (items != null && !(items is List<T>) && items.Count > 0) {
                Items.AddRange(items);
            }
            // If we can order then do it. Otherwise check the items list state.
            // This way can use OrderedList with external list already ordered.
            if (order) {
                Order();
            } else if (itemsAreOrdered) {
                // The caller's claim is trusted without checking, which lets an already sorted
                // list skip sorting.
                _isOrdered = true;
            }
        }
        public OrderedListBase(int count) : base(new List<T>(count), true) { }

        public bool IsOrdered {
            get { return _isOrdered; }
            protected set {
                if (_isOrdered == value) {
                    return;
                }
                _isOrdered = value;
                OnPropertyChanged("IsOrdered", _isOrdered, !_isOrdered);
            }
        }
        public void Order(bool testOrdered = true) {
            // Passing testOrdered false forces a sort even when the flag is already set.
            if (IsOrdered & testOrdered) {
                return;
            }
            if (Count > 0) {
                using (SuppressChangeNotifications()) {
                    DoOrder();
                }
                // One reset replaces the per-item events that were suppressed while sorting.
                OnItemsReset();
            }
            // An empty list is marked ordered without sorting.
            IsOrdered = true;
        }
        protected abstract void DoOrder();

        protected override void OnItemSubChanged(T item, EventArgs e)
        {
            if (!SuppressingChangeNotifications && ItemSubChangedAffectsOrder(item, e)) {
                IsOrdered = false;
            }
            base.OnItemSubChanged(item, e);
        }
        /// <summary>
        /// Every sub-change is assumed to affect order unless a subclass narrows this.
        /// </summary>
        protected virtual bool ItemSubChangedAffectsOrder(T item, EventArgs e) { return true; }
        protected override void OnItemsChanged(IndexedItemsChangedEventArgs<int> e)
        {
            if (!SuppressingChangeNotifications && IsOrdered && ShoudResetIsOrdered(e)) {
                IsOrdered = false;
            }
            base.OnItemsChanged(e);
        }
        protected virtual bool ShoudResetIsOrdered(IndexedItemsChangedEventArgs<int> e) {
            // Any change other than Remove clears the flag.
            return e.Change != ItemsChanges.Remove;
        }

        private
            bool _isOrdered;
    }
}
