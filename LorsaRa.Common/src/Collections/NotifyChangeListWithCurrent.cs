/*
 * Adds a current position to the notifying list, kept in _currentIndex, where -1 means there is
 * none. Every list change passes through OnItemsChanged, which shifts the index so it keeps
 * pointing at the same item where it can, and announces Current when the item under it changes.
 * SetCurrentIndex is the one place that normalises and announces a new index. The serializer
 * stores the index, and the activator restores it through the setter after the base fill.
 */
using System.Collections.Generic;
using LorsaRa.Common.Events;
using LorsaRa.Common.XML;

namespace LorsaRa.Common.Collections
{
    /// <summary>
    /// <see cref="NotifyChangeList{T}"/> with a current item that follows removals; an item added while
    /// there is no current item becomes current.
    /// </summary>
    public class NotifyChangeListWithCurrent<T> : NotifyChangeList<T>, IListWithCurrent<T>
    {
        private int _currentIndex = -1;

        public NotifyChangeListWithCurrent() { }
        public NotifyChangeListWithCurrent(bool notifyItemsSubchanges) : base(notifyItemsSubchanges) { }
        public NotifyChangeListWithCurrent(IEnumerable<T> items, bool notifyItemsSubchanges) : base(items, notifyItemsSubchanges) { }

        public T Current
        {
            get { return _currentIndex >= 0 && _currentIndex < Count ? this[_currentIndex] : default(T); }
            set { CurrentIndex = IndexOf(value); }
        }

        public int CurrentIndex
        {
            get { return _currentIndex; }
            set { SetCurrentIndex(value); }
        }

        /// <summary>
        /// Returns true when the index changed; raises CurrentIndex and Current.
        /// </summary>
        protected virtual bool SetCurrentIndex(int index)
        {
            // Any out-of-range index becomes -1, so setting Current to an item not in the list
            // clears it.
            if (index < -1 || index >= Count)
                index = -1;
            if (_currentIndex == index)
                return false;
            T oldCurrent = Current;
            int oldIndex = _currentIndex;
            _currentIndex = index;
            // CurrentIndex is announced before Current; Current is read after the assignment, so
            // it gives the new item.
            OnPropertyChanged(nameof(CurrentIndex), index, oldIndex);
            OnPropertyChanged(nameof(Current), Current, oldCurrent);
            return true;
        }

        protected override void OnItemsChanged(IndexedItemsChangedEventArgs<int> e)
        {
            // Kept for finding the same item again after a move or reset.
            T current = _currentIndex >= 0 && _currentIndex < Count ? this[_currentIndex] : default(T);
            // The base only drops events while they are suppressed; the index bookkeeping below
            // still runs.
            base.OnItemsChanged(e);
            if (_currentIndex < 0)
            {
                // An item added to a list with no current item becomes current.
                if (e.Change == ItemsChanges.Add)
                    SetCurrentIndex(e.NewIndex);
                return;
            }
            // Example: with current 3, RemoveAt(1) gives current 2, still the same item, with no
            // event; an insert at or before the current index shifts it up the same way.
            if (e.Change == ItemsChanges.Remove && e.OldIndex < _currentIndex)
                _currentIndex--;
            else if (e.Change == ItemsChanges.Add && e.NewIndex <= _currentIndex)
                _currentIndex++;
            else if (e.Change == ItemsChanges.Move || e.Change == ItemsChanges.Reset)
            {
                int i = IndexOf(current);
                if (i >= 0)
                    _currentIndex = i;
            }
            // Example: [A,B,C] with current 2 and RemoveAt(2) leaves Count 2, so the index falls
            // to 1, and Clear brings it to -1; otherwise, when the current item itself was removed
            // or replaced, the index stays and Current is announced with the old item.
            if (_currentIndex >= Count)
                SetCurrentIndex(Count - 1);
            else if (e.Change == ItemsChanges.Remove && e.OldIndex == _currentIndex || e.Change == ItemsChanges.Replace && e.NewIndex == _currentIndex)
                OnPropertyChanged(nameof(Current), Current, e.OldValue);
        }

        public new class Serializator : NotifyChangeList<T>.Serializator
        {
            public override void Serialize(object item, ISerializationData data)
            {
                base.Serialize(item, data);
                data.AddValueType((item as NotifyChangeListWithCurrent<T>)._currentIndex, "CurrentIndex");
            }
        }

        public new class Activator : IListActivator<T>
        {
            /// <summary>
            /// The empty List&lt;T&gt; with capacity count is adopted as the backing list by the
            /// base constructor.
            /// </summary>
            public Activator() : base((count, data) => new NotifyChangeListWithCurrent<T>(new List<T>(count), !data.GetPropertyValue<bool>("DontNotifyItemsSubchanges", false)), (count, data) => new T[count]) { }

            public override void FillProperties(IDeserializationData data, object item)
            {
                base.FillProperties(data, item);
                var list = item as NotifyChangeListWithCurrent<T>;
                // Restored through the setter, so a saved index outside the list becomes -1, as
                // does a missing value.
                if (list != null)
                    list.CurrentIndex = data.GetPropertyValue<int>("CurrentIndex", -1);
            }
        }
    }
}
