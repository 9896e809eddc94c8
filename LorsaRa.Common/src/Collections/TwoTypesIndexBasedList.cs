using System;
using System.Collections.Generic;
using System.Linq;
using LorsaRa.Common.Events;

namespace LorsaRa.Common.Collections
{
    /// <summary>
    /// Expects only two types T1 and T2. The idea is to have two lists of T1 and T2 items represented by one index based list.
    /// It is primarily designed for list 1 having indexes 0, ..., count1 - 1, and list2 having indexes count1, ..., count1 + count2 - 1.
    /// Then any other access mode should work, but not tested fully.
    /// </summary>
    /// <typeparam name="T1">One of the types.</typeparam>
    /// <typeparam name="T2">Another type.</typeparam>
    public class TwoTypesIndexBasedList<T1, T2> : IndexBasedList<object>
    {
        private IList<T1> _list1;
        private IList<T2> _list2;

        /// <summary>
        /// Creates the list based on already existing list1 and list2.
        /// </summary>
        /// <param name="list1">List1</param>
        /// <param name="list2">List2</param>
        public TwoTypesIndexBasedList(IList<T1> list1, IList<T2> list2)
        {
            // Equal types would make "item is T1" true for every item, so items of the second kind
            // could never be routed to List2 and inner indexes would be ambiguous.
            if (typeof(T1) == typeof(T2))
                throw new NotSupportedException("T1 and T2 types must be different.");

            // pretend we have two empty lists if the passed in lists are null
            if (list1 == null)
                list1 = new List<T1>();
            if (list2 == null)
                list2 = new List<T2>();

            // setup the lists
            _list1 = list1;
            // Only lists that raise IndexedItemsChangedEventArgs are observed; plain lists changed
            // from outside this class raise no translated notification.
            var notifyList1 = list1 as INotifyChangedList<T1>;
            if (notifyList1 != null)
                notifyList1.PropertyChanged += List1_PropertyChanged;
            _list2 = list2;
            var notifyList2 = list2 as INotifyChangedList<T2>;
            if (notifyList2 != null)
                notifyList2.PropertyChanged += List2_PropertyChanged;
        }

        /// <summary>
        /// Property with list of items of type T1.
        /// </summary>
        public IList<T1> List1
        {
            get
            {
                return _list1;
            }
        }
        /// <summary>
        /// Property with list of items of type T2.
        /// </summary>
        public IList<T2> List2
        {
            get
            {
                return _list2;
            }
        }

        /// <summary>
        /// Returns the sum of lenghts of both sublists.
        /// </summary>
        public override int UnitedCount
        {
            get
            {
                // The united index range is 0 .. Count1 + Count2 - 1, with List2 items placed
                // after all List1 items.
                return this.List1.Count + this.List2.Count;
            }
        }

        /// <summary>
        /// It works if both sublists are writable.
        /// </summary>
        public override bool IsReadOnly
        {
            get
            {
                return this.List1.IsReadOnly || this.List2.IsReadOnly;
            }
        }

        /// <summary>
        /// If innerIndex &gt;= 0 then returns List1[innerIndex] else
        /// List2 index transformed by TransformList2Index() is used.
        /// </summary>
        /// <param name="innerIndex">innerIndex from current sublist.</param>
        /// <returns>One of two: List1[innerIndex] or List2[innerIndex].</returns>
        protected override object GetItem(int innerIndex)
        {
            // Inner indexes are signed: non-negative ones address List1 directly, negative ones
            // address List2 (-1 is List2[0], -2 is List2[1]).
            return (innerIndex >= 0) ? (object)this.List1[innerIndex] :
                (object)this.List2[TransformList2Index(innerIndex)];
        }

        /// <summary>
        /// Works as above, but for setting an item.
        /// </summary>
        /// <param name="innerIndex">Index of item from the current sublist.</param>
        /// <param name="item">New value to set.</param>
        protected override void SetItem(int innerIndex, object item)
        {
            // Validation runs before the casts so that a wrong type gives an ArgumentException
            // instead of an InvalidCastException.
            ValidateItemType(item);
            if (innerIndex >= 0)
                this.List1[innerIndex] = (T1)item;
            else
                this.List2[TransformList2Index(innerIndex)] = (T2)item;
        }

        /// <summary>
        /// Inserts the item into its sublist: at the given index if the list is united, else at the end of the sublist.
        /// </summary>
        /// <param name="index">Index where to insert (used only if the list is united).</param>
        /// <param name="item">Item to insert.</param>
        /// <returns>Index from all sublists where the item was inserted.</returns>
        protected override int InsertItem(int index, object item)
        {
            ValidateItemType(item);
            if (item is T1)
            {
                // When the list is not united, the requested position is ignored and the item is
                // appended to its own sublist.
                if (!this.IsUnited)
                    index = this.List1.Count;
                this.List1.Insert(index, (T1)item);
            }
            else
            {
                // A united index past List1 is rebased onto List2, e.g. index 5 with List1.Count 3
                // becomes List2 position 2.
                if (this.IsUnited)
                    index -= this.List1.Count;
                else
                    index = this.List2.Count;
                this.List2.Insert(index, (T2)item);
                // The returned value is an inner index, so a List2 position p comes back as -p -
                // 1.
                index = TransformList2Index(index);
            }
            return index;
        }

        /// <summary>
        /// Works as above, but removes an item.
        /// </summary>
        /// <param name="innerIndex">Index of item from the current sublist.</param>
        protected override void RemoveItem(int innerIndex)
        {
            if (innerIndex >= 0)
                this.List1.RemoveAt(innerIndex);
            else
                this.List2.RemoveAt(TransformList2Index(innerIndex));
        }

        /// <summary>
        /// Clears both sublists.
        /// </summary>
        protected override void ClearItems()
        {
            this.List1.Clear();
            this.List2.Clear();
        }

        /// <summary>
        /// Indexes above list1 count are transformed using TransformList2Index and Count of list 1.
        /// </summary>
        /// <param name="index">Index from the current sublist.</param>
        /// <returns>Index from both sublists.</returns>
        protected override int GetUnitedInnerIndex(int index)
        {
            int list1Count = this.List1.Count;
            // Example: with List1.Count 3, united index 4 maps to List2 position 1, returned as
            // inner index -2.
            return (index < list1Count) ? index :
                TransformList2Index(index - list1Count);
        }

        /// <summary>
        /// Indexes of list1 stay the smae, list2 indexes are transformed using TransformList2Index, with List1.Count added.
        /// </summary>
        /// <param name="innerIndex">Index from the current sublist.</param>
        /// <returns>Index from both sublists.</returns>
        protected override int GetUnitedIndex(int innerIndex)
        {
            // Example: inner index -2 is List2 position 1; with List1.Count 3 this gives united
            // index 4.
            return (innerIndex >= 0) ? innerIndex :
                TransformList2Index(innerIndex) + this.List1.Count;
        }

        /// <summary>
        /// Returns list1.Count - 1 if this is a list1 item, or UnitedCount - 1.
        /// </summary>
        /// <param name="item">Item to find appropriate index for.</param>
        /// <returns>Last index for this item in its sublist or both sublists.</returns>
        protected override int GetLastUnitedIndexInSubstore(object item)
        {
            ValidateItemType(item);
            // A T1 item must stay inside the List1 block, so its last slot is List1.Count - 1; a
            // T2 item can go up to the end of the whole list.
            if (item is T1)
                return this.List1.Count - 1;
            else
                return this.UnitedCount - 1;
        }

        /// <summary>
        /// Simple throws exceptions if item is not of type T1 or T2.
        /// </summary>
        /// <param name="item"></param>
        protected static void ValidateItemType(object item)
        {
            // A null item is neither T1 nor T2 and reaches item.GetType(), so null throws
            // NullReferenceException here rather than ArgumentException.
            if (!(item is T1) && !(item is T2))
                throw new ArgumentException(string.Format("Item type {0} is neither {1} nor {2}.", item.GetType(), typeof(T1), typeof(T2)),
                    "item");
        }

        /// <summary>
        /// Index of list2 (list2 index). 0 is -1, 1 is -2, 2 is -3 etc.
        /// </summary>
        /// <param name="index">List2 index (for indexes list2[0], list2[1] list2[2] etc.)</param>
        /// <returns>List2 index as it is accessed from the class (0 => -1, 1 => -2, 2 => -3 etc.)</returns>
        protected static int TransformList2Index(int index)
        {
            // The mapping is its own inverse: applying it twice returns the original index, so one
            // method converts in both directions.
            return -1 * index - 1;
        }

        private void List1_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (!(e is IndexedItemsChangedEventArgs<int>))
                return;

            var indexedItemsArgs = e as IndexedItemsChangedEventArgs<int>;
            this.TranslateInnerItemsChange(indexedItemsArgs.Change, indexedItemsArgs.NewValue, indexedItemsArgs.OldValue, indexedItemsArgs.NewIndex, indexedItemsArgs.OldIndex);
        }

        private void List2_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (!(e is IndexedItemsChangedEventArgs<int>))
                return;

            var indexedItemsArgs = e as IndexedItemsChangedEventArgs<int>;
            int list1count = this.List1.Count;
            // List2 indexes are shifted by List1.Count so listeners see united indexes, e.g. List2
            // index 0 with 3 List1 items is reported as 3.
            this.TranslateInnerItemsChange(indexedItemsArgs.Change, indexedItemsArgs.NewValue, indexedItemsArgs.OldValue, indexedItemsArgs.NewIndex + list1count, indexedItemsArgs.OldIndex + list1count);
        }
    }
}
