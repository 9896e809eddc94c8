/*
 * Adapts a single IList<T> to the IndexBasedList<T> base, where the united index and the inner
 * index are always the same number, so both index mappings return their argument unchanged. Reads,
 * writes, removals and clearing go straight to the wrapped list. If that list implements
 * INotifyChangedList<T>, its indexed item notifications are passed to TranslateInnerItemsChange.
 */
using System.Collections.Generic;
using System.ComponentModel;
using LorsaRa.Common.Events;

namespace LorsaRa.Common.Collections
{
    public class OneTypeIndexBasedList<T> : IndexBasedList<T>, IListView<T>
    {
        private IList<T> _list;

        public OneTypeIndexBasedList(IList<T> list)
        {
            // A null list is replaced with an empty List<T>, so List is never null after
            // construction.
            if (list == null)
                list = new List<T>();

            _list = list;

            var nclList = list as INotifyChangedList<T>;
            if (nclList != null)
                nclList.PropertyChanged += new PropertyChangedEventHandler(List_PropertyChanged);
        }

        public IList<T> List { get { return _list; } }

        public override int UnitedCount { get { return List.Count; } }

        public override bool IsReadOnly { get { return List.IsReadOnly; } }

        #region Internals
        protected override T GetItem(int innerIndex)
        {
            return List[innerIndex];
        }
        protected override void SetItem(int innerIndex, T item)
        {
            List[innerIndex] = item;
        }

        protected override int InsertItem(int index, T item)
        {
            // When not united, a new item always goes to the end and the requested index is
            // ignored. The returned index tells the caller where it landed: with Count 3, an
            // insert at 0 puts the item at 3 and returns 3.
            if (!IsUnited)
                index = List.Count;

            List.Insert(index, item);

            return index;
        }
        protected override void RemoveItem(int innerIndex)
        {
            List.RemoveAt(innerIndex);
        }
        protected override void ClearItems()
        {
            List.Clear();
        }

        protected override int GetUnitedInnerIndex(int index)
        {
            return index;
        }
        protected override int GetUnitedIndex(int innerIndex)
        {
            return innerIndex;
        }
        /// <summary>
        /// With one store, the last index for any item is the last index of the whole list: 4 for
        /// five items, and -1 when the list is empty.
        /// </summary>
        protected override int GetLastUnitedIndexInSubstore(T item)
        {
            return UnitedCount - 1;
        }
        #endregion


        private void List_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Other PropertyChanged notifications are ignored; only indexed changes keyed by int
            // are translated.
            if (!(e is IndexedItemsChangedEventArgs<int>))
                return;

            var indexedItemsArgs = e as IndexedItemsChangedEventArgs<int>;

            TranslateInnerItemsChange(indexedItemsArgs.Change, (T)indexedItemsArgs.NewValue, (T)indexedItemsArgs.OldValue, indexedItemsArgs.NewIndex, indexedItemsArgs.OldIndex);
        }
    }
}
