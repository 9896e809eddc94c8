/*
 * Keeps the items in a List<T> and turns each mutation into one IndexedItemsChangedEventArgs,
 * raised first as PropertyChanged and then converted to CollectionChanged. A single-item mutation
 * first changes the list, then registers or unregisters each entering or leaving item for its own
 * changes when that option is on, and only then raises the event. Clear, AddRange, RemoveRange and
 * Sort raise one reset instead of per-item events. Item changes come back through OnSubChanged
 * tagged with ItemsKey and go to OnItemSubChanged. The nested classes save and rebuild the list
 * together with the sub-change flag.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using LorsaRa.Common.Events;
using LorsaRa.Common.XML;

namespace LorsaRa.Common.Collections
{
    /// <summary>
    /// List over a <see cref="List{T}"/> that reports each change as <see cref="IndexedItemsChangedEventArgs{T}"/>
    /// through PropertyChanged and CollectionChanged, and optionally the items' own changes.
    /// </summary>
    public class NotifyChangeList<T> : NotifyPropertyChange, INotifyChangeList<T>, IMoveItemList<T>, IList, INotifyCollectionChanged
    {
        /// <summary>
        /// Tag passed with every item registration; OnSubChanged recognises item changes by
        /// comparing against this same string instance by reference.
        /// </summary>
        private static readonly string ItemsKey = IndexedItemsChangedEventArgs<int>.IndexerName;
        private List<T> _items;
        private bool _notifyItemsSubchanges;

        public NotifyChangeList() : this(true) { }
        public NotifyChangeList(bool notifyItemsSubchanges) : this(new List<T>(), notifyItemsSubchanges) { }
        public NotifyChangeList(int capacity, bool notifyItemsSubchanges) : this(new List<T>(capacity), notifyItemsSubchanges) { }
        public NotifyChangeList(IEnumerable<T> items, bool notifyItemsSubchanges = true)
        {
            // A List<T> argument becomes the backing list itself, not a copy, so later changes
            // made directly to it raise no events; any other sequence is copied, and null gives an
            // empty list.
            _items = items as List<T> ?? (items == null ? new List<T>() : new List<T>(items));
            _notifyItemsSubchanges = notifyItemsSubchanges;
            // Items present from the start never pass through Insert, so they are registered here.
            if (notifyItemsSubchanges)
                foreach (var item in _items)
                    RegisterSubChange(true, item, ItemsKey);
        }

        /// <summary>
        /// Changes made through this list bypass both the events and item registration.
        /// </summary>
        public List<T> Items { get { return _items; } }
        public bool NotifyItemsSubchanges { get { return _notifyItemsSubchanges; } }

        public event NotifyCollectionChangedEventHandler CollectionChanged;

        public T this[int index]
        {
            get { return _items[index]; }
            set
            {
                // The old item is unregistered before the new one is registered, and the event
                // follows both, so handlers see the finished replacement.
                T old = _items[index];
                _items[index] = value;
                OnItemContainmentChanged(index, old, false);
                OnItemContainmentChanged(index, value, true);
                OnItemsChanged(new IndexedItemsChangedEventArgs<int>(value, old, index));
            }
        }

        public int Count { get { return _items.Count; } }
        public bool IsEmpty { get { return _items.Count == 0; } }
        public bool IsReadOnly { get { return false; } }
        public int IndexOf(T item) { return _items.IndexOf(item); }
        public bool Contains(T item) { return _items.Contains(item); }
        public void CopyTo(T[] array, int arrayIndex) { _items.CopyTo(array, arrayIndex); }
        public IEnumerator<T> GetEnumerator() { return _items.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return _items.GetEnumerator(); }

        /// <summary>
        /// Appends through Insert, so one insert event is raised with the previous Count as its
        /// index.
        /// </summary>
        public void Add(T item) { Insert(_items.Count, item); }

        public void Insert(int index, T item)
        {
            _items.Insert(index, item);
            OnItemContainmentChanged(index, item, true);
            OnItemsChanged(new IndexedItemsChangedEventArgs<int>(true, item, index));
        }

        public void RemoveAt(int index)
        {
            // Read before removal so that unregistration and the event both get the removed item.
            T item = _items[index];
            _items.RemoveAt(index);
            OnItemContainmentChanged(index, item, false);
            OnItemsChanged(new IndexedItemsChangedEventArgs<int>(false, item, index));
        }

        public bool Remove(T item)
        {
            // Removes only the first equal item; when none is found nothing changes and no event
            // is raised.
            int index = _items.IndexOf(item);
            if (index < 0)
                return false;
            RemoveAt(index);
            return true;
        }

        public void Clear()
        {
            // The snapshot lets each former item be unregistered after the list is emptied; the
            // reset is raised even when the list was already empty.
            var old = _items.ToArray();
            _items.Clear();
            for (int i = 0; i < old.Length; i++)
                OnItemContainmentChanged(i, old[i], false);
            OnItemsReset();
        }

        public void Move(int oldIndex, int newIndex)
        {
            if (oldIndex == newIndex)
                return;
            T item = _items[oldIndex];
            _items.RemoveAt(oldIndex);
            // newIndex counts positions after the removal: [A,B,C] with Move(0,2) gives [B,C] and
            // then [B,C,A]. Registration is untouched because the item stays in the list.
            _items.Insert(newIndex, item);
            OnItemsChanged(new IndexedItemsChangedEventArgs<int>(item, newIndex, oldIndex));
        }

        public void AddRange(IEnumerable<T> items)
        {
            int index = _items.Count;
            // All items are appended first and registered afterwards; no reset is raised when the
            // sequence was empty.
            _items.AddRange(items);
            for (int i = index; i < _items.Count; i++)
                OnItemContainmentChanged(i, _items[i], true);
            if (_items.Count > index)
                OnItemsReset();
        }

        /// <summary>
        /// Adds the items without raising any change event, for example while an object is rebuilt
        /// from saved data.
        /// </summary>
        public void AddRangeWithoutNotifications(IEnumerable<T> items) => _items.AddRange(items);

        public void RemoveRange(int index, int count)
        {
            // Copied before removal, so index + i is each removed item's former position; the
            // reset needs a positive count.
            var old = _items.GetRange(index, count);
            _items.RemoveRange(index, count);
            for (int i = 0; i < old.Count; i++)
                OnItemContainmentChanged(index + i, old[i], false);
            if (count > 0)
                OnItemsReset();
        }

        public void Sort(Comparison<T> comparison)
        {
            // Membership is unchanged, so no registration changes, only a reset.
            _items.Sort(comparison);
            OnItemsReset();
        }

        public void OnItemsReset()
        {
            // Empty args stand for a reset.
            OnItemsChanged(IndexedItemsChangedEventArgs<int>.Empty);
        }

        /// <summary>
        /// Called when an item enters (added) or leaves the list; registers its own changes.
        /// </summary>
        protected virtual void OnItemContainmentChanged(int index, T item, bool added)
        {
            if (_notifyItemsSubchanges)
                RegisterSubChange(added, item, ItemsKey);
        }

        protected virtual void OnItemsChanged(IndexedItemsChangedEventArgs<int> e)
        {
            // While notifications are suppressed the event is dropped, not queued, although the
            // list has already changed.
            if (SuppressingChangeNotifications)
                return;
            OnPropertyChanged(e);
            OnCollectionChanged(Events.Helper.ToNotifyCollectionChanged(e));
        }

        protected virtual void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            CollectionChanged?.Invoke(this, e);
        }

        protected virtual void OnItemSubChanged(T item, EventArgs e)
        {
            base.OnSubChanged(item, e, ItemsKey);
        }

        protected override void OnSubChanged(object sender, EventArgs e, object data)
        {
            // Only changes registered under ItemsKey that come from a T count as item changes;
            // everything else goes to the base handling.
            if (ReferenceEquals(data, ItemsKey) && sender is T)
                OnItemSubChanged((T)sender, e);
            else
                base.OnSubChanged(sender, e, data);
        }

        protected override object DoClone(object context)
        {
            var clone = (NotifyChangeList<T>)base.DoClone(context);
            // The clone starts without handlers, so subscribers of this list are not called for
            // the clone's changes.
            clone.CollectionChanged = null;
            clone._items = new List<T>(_items.Count);
            foreach (var item in _items)
                clone._items.Add(item is ICloneable ? (T)(item as ICloneable).Clone() : item);
            // The clone registers its own items, so their changes reach the clone and not the
            // original.
            if (_notifyItemsSubchanges)
                foreach (var item in clone._items)
                    clone.RegisterSubChange(true, item, ItemsKey);
            return clone;
        }

        #region IList
        bool IList.IsFixedSize { get { return false; } }
        bool ICollection.IsSynchronized { get { return false; } }
        object ICollection.SyncRoot { get { return ((ICollection)_items).SyncRoot; } }
        object IList.this[int index] { get { return this[index]; } set { this[index] = (T)value; } }
        /// <summary>
        /// Add appends, so the new item's index is Count - 1.
        /// </summary>
        int IList.Add(object value) { Add((T)value); return Count - 1; }
        /// <summary>
        /// A value that is not a T gives false here, -1 from IndexOf and nothing from Remove, while
        /// the indexer, Add and Insert cast it and throw InvalidCastException.
        /// </summary>
        bool IList.Contains(object value) { return value is T && Contains((T)value); }
        int IList.IndexOf(object value) { return value is T ? IndexOf((T)value) : -1; }
        void IList.Insert(int index, object value) { Insert(index, (T)value); }
        void IList.Remove(object value) { if (value is T) Remove((T)value); }
        void ICollection.CopyTo(Array array, int index) { ((ICollection)_items).CopyTo(array, index); }
        #endregion

        public class Serializator : ArraySerializator
        {
            public override void Serialize(object item, ISerializationData data)
            {
                base.Serialize(item, data);
                // The flag is written only when it is off; the activators read a missing value as
                // on.
                if (!(item as NotifyChangeList<T>)._notifyItemsSubchanges)
                    data.AddValueType(true, "DontNotifyItemsSubchanges");
            }
        }

        public class BinarySerializator : BinaryArraySerializator<T>
        {
            public BinarySerializator(Action<T, byte[], int> getBytes, int stride) : base(getBytes, stride) { }
        }

        public class Activator : IListActivator<T>
        {
            /// <summary>
            /// Builds an empty list with capacity count that honours the stored flag; the second
            /// delegate builds a plain array of count items.
            /// </summary>
            public Activator() : base((count, data) => new NotifyChangeList<T>(count, !data.GetPropertyValue<bool>("DontNotifyItemsSubchanges", false)), (count, data) => new T[count]) { }
        }

        public class BinaryActivator : BinaryArrayActivator<T>
        {
            public BinaryActivator(Func<byte[], int, T> createItem, int stride, Func<int, IDeserializationData, IList<T>> createListDelegate, Func<int, IDeserializationData, IList<T>> createSimpleContainer = null)
                : base(createItem, stride, createListDelegate, createSimpleContainer) { }
        }
    }
}
