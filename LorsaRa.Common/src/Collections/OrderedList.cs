/*
 * Sorts the list by the element type's own IComparable order; the base class decides when sorting
 * runs and whether the list counts as ordered.
 */
using System;
using System.Collections.Generic;

namespace LorsaRa.Common.Collections
{
    public class OrderedList<T> : OrderedListBase<T> where T : IComparable<T>
    {
        public OrderedList() : base() { }
        public OrderedList(bool order, IList<T> items, bool itemsAreOrdered = false)
            : base(order, items, itemsAreOrdered, true) { }
        public OrderedList(int count) : base(count) { }

        protected override void DoOrder() {
            if (Count > 1) {
                // A list of zero or one item is already in order, so the sort is skipped.
                Items.Sort();
            }
        }
    }
}
