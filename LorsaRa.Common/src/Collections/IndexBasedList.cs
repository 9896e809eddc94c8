using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using LorsaRa.Common.Events;

namespace LorsaRa.Common.Collections
{
  /// <summary>Represents a list of items based on indexes of the list.</summary>
  /// <remarks>The list can be united, so all indexes, that are used, point to a unique item of the list. If the list is not united the item that an index points to can be uniquely identified by an inner index. The inner index points directly to an item of an inner list (if it exists) of the object that implements the derived class. The list object is not ideal when the list has many items and is often changed, because the indexes are united after each change of the list.</remarks>
  /// <typeparam name="T">The type of items.</typeparam>
  public abstract class IndexBasedList<T> : NotifyPropertyChange, INotifyChangedList<T>, INotifyCollectionChanged
  {
    #region Variables

    private NotifyCollectionChangedEventHandler _collectionChanged;

    /// <summary>
    /// Used only when the list is not united: entry i holds the inner index of the item shown at
    /// position i, and the same inner index may appear more than once.
    /// </summary>
    private NotifyChangeList<int> _innerIndexes;
    private List<int> _innerIndexesInnerList;

    private bool _isUnited = true;
    private bool _removeItemsWhileFiltering;

    #endregion
    #region Constructors

    /// <summary>Initializes an instance of the <see cref="IndexBasedList&lt;T&gt;"/> class.</summary>
    public IndexBasedList()
    {
      _innerIndexesInnerList = new List<int>();
      // Changes made directly to InnerIndexes by callers reach InnerIndexes_PropertyChanged;
      // internal edits go through _innerIndexesInnerList, which raises no events.
      _innerIndexes = new NotifyChangeList<int>(_innerIndexesInnerList, true);

      _innerIndexes.PropertyChanged += InnerIndexes_PropertyChanged;
    }

    #endregion
    #region Events

    /// <summary>Occurs when the collection is changed.</summary>
    public event NotifyCollectionChangedEventHandler CollectionChanged
    {
      add { _collectionChanged += value; }
      remove { _collectionChanged -= value; }
    }

    #endregion
    #region Properties

    /// <summary>Gets a number of items united in this list.</summary>
    public abstract int UnitedCount { get; }
    /// <summary>Gets an inner index of the item that the specified index of the list points to.</summary>
    /// <param name="index">An index of the list.</param>
    /// <returns>An inner index of the item that the index points to.</returns>
    protected abstract int GetUnitedInnerIndex(int index);
    /// <summary>Gets an index of an item that the specified inner index of this list points to.</summary>
    /// <param name="innerIndex">An inner index of an item.</param>
    /// <returns>An index of the item that the inner index points to.</returns>
    protected abstract int GetUnitedIndex(int innerIndex);
    /// <summary>Gets a last index of an item that the specified inner index of this list could point to.</summary>
    /// <param name="item">An item to which some inner list indexes point.</param>
    /// <returns>A last index of the item that some inner indexes of this list point to.</returns>
    protected abstract int GetLastUnitedIndexInSubstore(T item);
    /// <summary>Gets an item from the specified inner index of the list.</summary>
    protected abstract T GetItem(int innerIndex);
    /// <summary>Sets an item for the specified inner index of the list.</summary>
    protected abstract void SetItem(int innerIndex, T item);
    /// <summary>Insertes an item into an inner list at the specified index.</summary>
    /// <param name="index">An index where the item should be inserted.</param>
    /// <param name="item">An item that should be inserted.</param>
    /// <returns>An inner index of the inserted item.</returns>
    protected abstract int InsertItem(int index, T item);
    /// <summary>Removes an item from the inner list.</summary>
    /// <param name="innerIndex">An inner index of an item that should be removed.</param>
    protected abstract void RemoveItem(int innerIndex);
    /// <summary>Removes all items from the inner list.</summary>
    protected abstract void ClearItems();
    
    /// <summary>Gets a collection of inner indexes that are currently used for accessing items.</summary>
    public IList<int> InnerIndexes { get { return _innerIndexes; } }
    /// <summary>Represents if the indexes of this list are united with inner indexes of an inner list.</summary>
    public bool IsUnited
    {
      get { return _isUnited; }
      set
      {
        if (_isUnited == value) return;
        _isUnited = value;
        // Any switch between united and non-united mode changes what each index means, so a full
        // reset is raised.
        OnItemsReset();
      }
    }
    /// <summary>Represents if items are being removed while filtering this list.</summary>
    public bool RemoveItemsWhileFiltering
    {
      get { return _removeItemsWhileFiltering; }
      set { _removeItemsWhileFiltering = value; }
    }

    #endregion
    #region Methods

    #region Non-virtual Methods

    /// <summary>Returns an inner index of the item in an inner list that is pointed by the specified index of this list.</summary>
    /// <param name="index">An index of an item in this list.</param>
    /// <returns>An inner index of the specified item in an inner list.</returns>
    public int GetInnerIndex(int index)
    {
      if (index < 0) throw new ArgumentOutOfRangeException("index", index, "Must be in the range <0, Count).");

      // Only the lower bound is checked here; an index past the end is left to GetUnitedInnerIndex
      // or to the InnerIndexes list.
      if (IsUnited) return GetUnitedInnerIndex(index);
      else return InnerIndexes[index];
    }
    /// <summary>Returns an index of this list that points to the item in an inner list identified by the specified inner index.</summary>
    /// <param name="innerIndex">An inner index of the specified item in an inner list.</param>
    /// <returns>An index of the item in this list.</returns>
    public int GetIndex(int innerIndex)
    {
      if (IsUnited)
      {
        int index = GetUnitedIndex(innerIndex);
        // Inner indexes outside the united range give -1, the same as IndexOf returns for a
        // missing inner index in non-united mode.
        if (index < 0 || index >= UnitedCount) return -1;
        else return index;
      }
      else return InnerIndexes.IndexOf(innerIndex);
    }

    /// <summary>Copies the interval of this list to the specified array starting at the specified index of an array.</summary>
    /// <param name="index">An index of an item of this list where the copying should start.</param>
    /// <param name="array">An array that the items are to be copied to.</param>
    /// <param name="arrayIndex">An index of the array where the copying should start.</param>
    /// <param name="count">A number of items to be copied.</param>
    public void CopyTo(int index, T[] array, int arrayIndex, int count)
    {
      if (index < 0) throw new ArgumentOutOfRangeException("index", index, "Must be >= 0.");
      if (!(index < Count)) throw new ArgumentOutOfRangeException("index", index, "Must be < Count.");
      if (!(count > 0)) throw new ArgumentOutOfRangeException("count", count, "Must be > 0.");
      // For example, with Count 10 and index 7, at most 3 items can be copied.
      if (count > Count - index) throw new ArgumentOutOfRangeException("count", count, "So many items are not available.");

      if (array == null) throw new ArgumentNullException("array");
      if (array.Rank != 1) throw new ArgumentException("Must be one dimensional.", "array");
      if (arrayIndex < 0) throw new ArgumentOutOfRangeException("arrayIndex", arrayIndex, "Must be >= 0.");
      if (array.Length - arrayIndex < count) throw new ArgumentException("Does not have enough space.", "array");

      for (int i = 0; i < count; i++)
      {
        array[arrayIndex + i] = this[index + i];
      }
    }

    /// <summary>Sorts this list using the specified comparison.</summary>
    /// <param name="index">The index in this list at which to start sorting.</param>
    /// <param name="count">The number of items in the range to sort.</param>
    /// <param name="comparison">The comparison that should be used.</param>
    public void Sort(int index, int count, Comparison<T> comparison)
    {
      using (SuppressChangeNotifications())
      {
        // Sorting works on the inner index list, so a united list is first copied into explicit
        // indexes and left non-united; the data in the inner store is not reordered.
        UniteInnerIndexesIfUnited();
        _innerIndexesInnerList.Sort(index, count, GetInnerIndexComparer(comparison));
      }
      OnItemsReset();
    }
    /// <summary>Sorts this list using the specified comparison.</summary>
    /// <param name="comparison">The comparison that should be used.</param>
    public void Sort(Comparison<T> comparison)
    {
      using (SuppressChangeNotifications())
      {
        UniteInnerIndexesIfUnited();
        _innerIndexesInnerList.Sort(GetInnerIndexComparison(comparison));
      }
      OnItemsReset();
    }
    /// <summary>Sorts this list by removing or isolating the items that do not match the list of predicates.</summary>
    /// <param name="index">The index in this list at which to start filtering.</param>
    /// <param name="count">The number of items in the range to filter.</param>
    /// <param name="filter">The predicate that the items are to match.</param>
    public void Filter(int index, int count, Predicate<T> filter)
    {
      if (filter == null) throw new ArgumentNullException("filter");

      bool changed = false;
      using (SuppressChangeNotifications())
      {
        // The list counts as changed even when no item is filtered out, because leaving united
        // mode changes how indexes resolve.
        changed = UniteInnerIndexesIfUnited();

        T item;
        // The loop runs from the end, so RemoveAt does not shift positions that have not been
        // visited yet.
        for (int i = index + count - 1; i >= index; i--)
        {
          item = this[i];
          if (!filter(item))
          {
            changed = true;
            // With RemoveItemsWhileFiltering the item is deleted from the inner store; otherwise
            // only its index is dropped and the item stays in the store, hidden.
            if (RemoveItemsWhileFiltering) RemoveAt(i);
            else _innerIndexesInnerList.RemoveAt(i);
          }
        }
      }

      if (changed) OnItemsReset();
    }
    /// <summary>Sorts this list by removing or isolating the items that do not match the list of predicates.</summary>
    /// <param name="filter">The predicate that the items are to match.</param>
    public void Filter(Predicate<T> filter)
    {
      Filter(0, Count, filter);
    }

    /// <summary>Unites inner indexes of this list with the indexes of the list of a super class.</summary>
    public void UniteInnerIndexes()
    {
      using (SuppressChangeNotifications())
      {
        _innerIndexesInnerList.Clear();
        int count = UnitedCount;
        // Setting the capacity ahead of time avoids repeated growth while one entry is added for
        // each united item.
        _innerIndexesInnerList.Capacity = count;
        for (int i = 0; i < count; i++) _innerIndexesInnerList.Add(GetUnitedInnerIndex(i));
      }

      // In united mode the view does not change, so no reset is raised; when not united,
      // rebuilding the indexes brings back items that were hidden before.
      if (!IsUnited) OnItemsReset();
    }

    #region INotifyChangedList<T> Members

    void INotifyChangedList<T>.OnItemsReset()
    {
      OnItemsReset();
    }

    #endregion

    #endregion
    #region Protected Non-virtual Methods

    /// <summary>Gets a comparer of inner indexes.</summary>
    /// <param name="comparison">The comparison that should be used for items.</param>
    /// <returns>The comparer of inner indexes.</returns>
    protected IComparer<int> GetInnerIndexComparer(Comparison<T> comparison)
    {
      if (comparison == null) return null;
      else
      {
        Comparison<int> comparisonInnerIndex = GetInnerIndexComparison(comparison);
        return ComparisonHelper.ToComparer(comparisonInnerIndex);
      }
    }
    /// <summary>Gets a comparison of inner indexes</summary>
    /// <param name="comparison">The comparison that should be used for items.</param>
    /// <returns>The comparison of inner indexes.</returns>
    protected Comparison<int> GetInnerIndexComparison(Comparison<T> comparison)
    {
      if (comparison == null) return null;
      else
      {
        return (xInnerIndex, yInnerIndex) =>
        {
          T x = GetItem(xInnerIndex);
          T y = GetItem(yInnerIndex);

          return comparison(x, y);
        };
      }
    }

    /// <summary>Unites the indexes of this list with the indexes of the list of a derived class if it is needed.</summary>
    /// <returns>A value indicating whether the indexes were united.</returns>
    protected bool UniteInnerIndexesIfUnited()
    {
      // Returns false when already non-united, so callers such as Filter raise a reset only when
      // one is needed.
      if (!IsUnited) return false;

      using (SuppressChangeNotifications())
      {
        UniteInnerIndexes();
      }
      // Setting IsUnited raises OnItemsReset, but callers hold SuppressChangeNotifications, so
      // that reset is expected not to fire and they raise their own one afterwards.
      IsUnited = false;
      return true;
    }

    /// <summary>Remove inner indexes matching the specified inner index from the collection of inner indexes.</summary>
    /// <param name="innerIndex">An inner index that should be removed.</param>
    /// <param name="lastRemovedIndex">Returns an index of the last removed inner index.</param>
    /// <returns>Number of removed inner indexes.</returns>
    protected int RemoveInnerIndex(int innerIndex, out int lastRemovedIndex)
    {
      int index;
      int count = 0;

      lastRemovedIndex = -1;
      // The loop runs backwards so RemoveAt does not shift the entries still to be checked; the
      // first match found is therefore the highest position.
      for (int i = _innerIndexesInnerList.Count - 1; i >= 0; i--)
      {
        index = _innerIndexesInnerList[i];
        if (index == innerIndex)
        {
          _innerIndexesInnerList.RemoveAt(i);
          count++;
          // For example, with entries [4, 2, 4] and inner index 4, count is 2 and lastRemovedIndex
          // is 2.
          if (lastRemovedIndex < 0) lastRemovedIndex = i;
        }
      }

      return count;
    }
    /// <summary>Changes inner indexes at the specified indexes of this list.</summary>
    /// <param name="fromUnitedIndex">An index of this list from which to start to change indexes. Zero (0) if null.</param>
    /// <param name="toUnitedIndex">An index of this list up to which to change indexes. Last index if null.</param>
    /// <param name="newFromInnerIndex">An inner index that would be used at the index of this list specified by the fromUnitedIndex parameter.</param>
    /// <param name="newToInnerIndex">An inner index that would be used at the index of this list specified by the toUnitedIndex parameter.</param>
    /// <param name="increment">A value to increment inner indexes that are not specified by newFromInnerIndex and newToInnerIndex parameters.</param>
    private void ChangeInnerIndexes(int? fromUnitedIndex, int? toUnitedIndex, int? newFromInnerIndex, int? newToInnerIndex, int increment)
    {
      if (!fromUnitedIndex.HasValue) fromUnitedIndex = 0;
      // With no end given, the range runs to the last united index, UnitedCount - 1.
      if (!toUnitedIndex.HasValue) toUnitedIndex = UnitedCount - 1;

      if (fromUnitedIndex > toUnitedIndex) throw new ArgumentException("fromUnitedIndex must be <= toUnitedIndex.");
      if (fromUnitedIndex >= UnitedCount) throw new ArgumentOutOfRangeException("fromUnitedIndex", fromUnitedIndex, "Must be < UnitedCount.");

      int fromInnerIndex = GetUnitedInnerIndex(fromUnitedIndex.Value);
      int toInnerIndex = GetUnitedInnerIndex(toUnitedIndex.Value);
      int innerIndex, unitedIndex;


      for (int i = _innerIndexesInnerList.Count - 1; i >= 0; i--)
      {
        innerIndex = _innerIndexesInnerList[i];
        unitedIndex = GetUnitedIndex(innerIndex);

        if (unitedIndex < fromUnitedIndex || unitedIndex > toUnitedIndex)
        {
          continue;
        }
        else if (newFromInnerIndex.HasValue && innerIndex == fromInnerIndex)
        {
          // The stored entry that pointed at the range start gets the explicit new inner index and
          // is not shifted by the increment.
          _innerIndexesInnerList[i] = newFromInnerIndex.Value;
        }
        else if (newToInnerIndex.HasValue && innerIndex == toInnerIndex)
        {
          _innerIndexesInnerList[i] = newToInnerIndex.Value;
        }
        else
        {
          // Every other entry in the range moves to the inner index of its united position shifted
          // by increment; for example, increment +1 maps united position 3 to the inner index at
          // position 4.
          innerIndex = GetUnitedInnerIndex(unitedIndex + increment);
          _innerIndexesInnerList[i] = innerIndex;
        }
      }
    }

    #endregion

    #region Protected Virtual Methods

    /// <summary>Is called when the items are changed in this list.</summary>
    /// <param name="e">The <see cref="IndexedItemsChangedEventArgs&lt;int&gt;"/> that contains the event data.</param>
    protected virtual void OnItemsChanged(IndexedItemsChangedEventArgs<int> e)
    {
      OnPropertyChanged(e);
      // Each change is raised twice: as a property change with index details, and converted to the
      // standard collection-changed event.
      OnCollectionChanged(Events.Helper.ToNotifyCollectionChanged(e));
    }

    /// <summary>Is called when an item is inserted.</summary>
    /// <param name="index">An index of this list of the inserted item.</param>
    /// <param name="item">An inserted item.</param>
    protected virtual void OnItemInserted(int index, T item)
    {
      OnItemsChanged(new IndexedItemsChangedEventArgs<int>(true, item, index));
    }
    /// <summary>Is called when an item is removed.</summary>
    /// <param name="index">An index of this list of the removed item.</param>
    /// <param name="item">A removed item.</param>
    protected virtual void OnItemRemoved(int index, T item)
    {
      OnItemsChanged(new IndexedItemsChangedEventArgs<int>(false, item, index));
    }
    /// <summary>Is called when an item is replaced.</summary>
    /// <param name="index">An index of this list of the replaced item.</param>
    /// <param name="newItem">An item that was placed at the specified index.</param>
    /// <param name="oldItem">An item that was replaced.</param>
    protected virtual void OnItemReplaced(int index, T newItem, T oldItem)
    {
      OnItemsChanged(new IndexedItemsChangedEventArgs<int>(newItem, oldItem, index));
    }
    /// <summary>Is called when an item is moved.</summary>
    /// <param name="newIndex">An index of this list of an item after it has been moved.</param>
    /// <param name="oldIndex">An index of this list of an item before it was moved.</param>
    /// <param name="item">A moved item.</param>
    protected virtual void OnItemMoved(int newIndex, int oldIndex, T item)
    {
      OnItemsChanged(new IndexedItemsChangedEventArgs<int>(item, newIndex, oldIndex));
    }
    /// <summary>Is called when items are reset.</summary>
    protected virtual void OnItemsReset()
    {
      OnItemsChanged(IndexedItemsChangedEventArgs<int>.Empty);
    }
    /// <summary>Is called when the collection is changed.</summary>
    /// <param name="e">The <see cref="NotifyCollectionChangedEventArgs"/> that contains the event data.</param>
    protected virtual void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
    {
      if (_collectionChanged != null)
        _collectionChanged(this, e);
    }

    /// <summary>Translates the changes of the specified item from an inner list.</summary>
    /// <param name="change">The change of the inner.</param>
    /// <param name="newItem">The item that was added or replaced with.</param>
    /// <param name="oldItem">The item that was removed or replaced.</param>
    /// <param name="newUnitedIndex">The united index of the item that was added or replaced with.</param>
    /// <param name="oldUnitedIndex">The united index of the item that was removed or replaced.</param>
    protected virtual void TranslateInnerItemsChange(ItemsChanges change, T newItem, T oldItem, int newUnitedIndex, int oldUnitedIndex)
    {
      // Changes this list makes itself are reported by its own methods after the change, so inner
      // changes seen while suppressing would otherwise be reported twice.
      if (SuppressingChangeNotifications) return;

      int newInnerIndex = GetUnitedInnerIndex(newUnitedIndex);
      int oldInnerIndex = GetUnitedInnerIndex(oldUnitedIndex);
      int index = -1;
      int lastIndex = -1;
      int lastUnitedIndex;

      switch (change)
      {
        case ItemsChanges.Add:
          if (IsUnited)
          {
            OnItemInserted(GetIndex(newInnerIndex), newItem);
          }
          else
          {
            // Change already stored inner indexes.
            lastUnitedIndex = GetLastUnitedIndexInSubstore(newItem);
            // In non-united mode the new item is not shown in this list; only the stored indexes
            // after it in the same substore are moved up to keep them pointing at the same items.
            if (newUnitedIndex < lastUnitedIndex)
              ChangeInnerIndexes(newUnitedIndex + 1, lastUnitedIndex, null, null, +1); // We have not add the inner index of the new inner item to the collection.
          }
          break;
        case ItemsChanges.Remove:
          int removeCount = 1;
          if (IsUnited) lastIndex = GetIndex(oldInnerIndex);
          else removeCount = RemoveInnerIndex(oldInnerIndex, out lastIndex); // Remove inner index of the removed item.

          // Several positions showed the removed item, and one remove event cannot describe that,
          // so a full reset is raised.
          if (removeCount > 1) OnItemsReset();
          else if (removeCount == 1)
          {
            if (!IsUnited)
            {
              lastUnitedIndex = GetLastUnitedIndexInSubstore(oldItem);
              if (oldUnitedIndex < lastUnitedIndex)
                ChangeInnerIndexes(oldUnitedIndex, lastUnitedIndex, null, null, -1);
            }
            OnItemRemoved(lastIndex, oldItem);
          }
          // Else, it was already removed and we have already raised notification, so do nothing
          break;
        case ItemsChanges.Replace:
          index = GetIndex(newInnerIndex);
          if (index < 0) return;

          int replaceCount = 1;
          if (!IsUnited)
          {
            // A second entry with the same value means the replaced item appears at more than one
            // position, so a reset is raised instead of one replace event.
            int replaceIndex = _innerIndexesInnerList.IndexOf(index, index + 1); // old inner index has already been replaced.
            if (replaceIndex >= 0) replaceCount++;
          }

          if (replaceCount > 1) OnItemsReset();
          else OnItemReplaced(index, newItem, oldItem);
          break;
        case ItemsChanges.Move:
          // Equal united indexes mean the order within this list did not change, so nothing is
          // raised.
          if (oldUnitedIndex == newUnitedIndex) return; // Item was moved between inner lists.

          if (IsUnited)
          {
            index = GetIndex(newInnerIndex);
            lastIndex = GetIndex(oldInnerIndex);
            OnItemMoved(index, lastIndex, newItem);
          }
          else
          {
            // Moving forward shifts the items in between down by one, and the moved item's entry
            // takes oldInnerIndex; moving back shifts them up, and its entry takes newInnerIndex.
            if (oldUnitedIndex < newUnitedIndex) ChangeInnerIndexes(oldUnitedIndex, newUnitedIndex, oldInnerIndex, null, -1);
            else ChangeInnerIndexes(newUnitedIndex, oldUnitedIndex, null, newInnerIndex, +1);
          }
          break;
        case ItemsChanges.Reset:
          if (IsUnited) OnItemsReset();
          else IsUnited = true;
          break;
      }
    }

    #endregion

    #region Event Handlers

    /// <summary>Is called when the property of the <see cref="InnerIndexes"/> is changed.</summary>
    private void InnerIndexes_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
      // Only explicit index edits made while not united are reported here; internal edits are
      // suppressed and report their own events.
      if (IsUnited || !(e is IndexedItemsChangedEventArgs<int>) || SuppressingChangeNotifications) return;

      IndexedItemsChangedEventArgs<int> args = e as IndexedItemsChangedEventArgs<int>;
      switch (args.Change)
      {
        case ItemsChanges.Add:
          // The event values are inner indexes, so each is turned into an item with GetItem before
          // the event is raised.
          OnItemInserted(args.NewIndex, GetItem((int)args.NewValue));
          break;
        case ItemsChanges.Remove:
          OnItemRemoved(args.OldIndex, GetItem((int)args.OldValue));
          break;
        case ItemsChanges.Replace:
          OnItemReplaced(args.NewIndex, GetItem((int)args.NewValue), GetItem((int)args.OldValue));
          break;
        case ItemsChanges.Move:
          OnItemMoved(args.NewIndex, args.OldIndex, GetItem((int)args.NewValue));
          break;
        case ItemsChanges.Reset:
          OnItemsReset();
          break;
      }
    }

    #endregion

    #region IList<T> Members

    /// <summary>Returns the index of the specified item in this list.</summary>
    /// <param name="item">The item that the index should be found for.</param>
    /// <returns>The index of the item.</returns>
    public int IndexOf(T item)
    {
      // The search runs from the end, so with duplicates this returns the last position, and
      // Remove takes away the last one.
      for (int i = Count - 1; i >= 0; i--)
      {
        if (EqualityComparer<T>.Default.Equals(this[i], item)) return i;
      }

      return -1;
    }
    /// <summary>Adds the specified item to this list at the specified index.</summary>
    /// <param name="index">The index where the item should be added.</param>
    /// <param name="item">The item that should be added.</param>
    public void Insert(int index, T item)
    {
      using (SuppressChangeNotifications())
      {
        // A placeholder keeps the positions of InnerIndexes aligned while InsertItem runs; it is
        // replaced with the real inner index afterwards or removed if InsertItem throws.
        if (!IsUnited) InnerIndexes.Insert(index, int.MinValue);

        try
        {
          int innerIndex = InsertItem(index, item);
          if (!IsUnited) InnerIndexes[index] = innerIndex;
        }
        catch (Exception)
        {
          if (!IsUnited) InnerIndexes.RemoveAt(index);
          throw;
        }
      }

      OnItemInserted(index, item);
    }
    /// <summary>Removes the item at the specified index of this list.</summary>
    /// <param name="index">The index of the item that should be removed.</param>
    public void RemoveAt(int index)
    {
      int innerIndex = GetInnerIndex(index);
      // The item is read before removal so the event can carry it after the store has dropped it.
      T item = GetItem(innerIndex);
      using (SuppressChangeNotifications())
      {
        if (!IsUnited) InnerIndexes.RemoveAt(index);

        try
        {
          RemoveItem(innerIndex);
        }
        catch (Exception)
        {
          // If the store throws, the index entry is put back so the view stays as it was before
          // the call.
          if (!IsUnited) InnerIndexes.Insert(index, innerIndex);
          throw;
        }
      }

      OnItemRemoved(index, item);
    }
    /// <summary>Replaces the item at the specified index of this list.</summary>
    /// <param name="index">The index of the item that should be replaced.</param>
    public T this[int index]
    {
      get { return GetItem(GetInnerIndex(index)); }
      set
      {
        int innerIndex = GetInnerIndex(index);
        T oldItem = GetItem(innerIndex);

        using (SuppressChangeNotifications())
        {
          SetItem(innerIndex, value);
        }

        OnItemReplaced(index, value, oldItem);
      }
    }

    #endregion

    #region ICollection<T> Members

    /// <summary>Returns the number of items in this list.</summary>
    public int Count
    {
      get
      {
        if (IsUnited) return UnitedCount;
        else return InnerIndexes.Count;
      }
    }

    /// <summary>Adds the specified item to this list.</summary>
    /// <param name="item">The item that should be added.</param>
    public void Add(T item)
    {
      // Add places the item right after the last item of the same substore, not always at the end
      // of the list.
      Insert(GetLastUnitedIndexInSubstore(item) + 1, item);
    }
    /// <summary>Clears this list.</summary>
    public void Clear()
    {
      using (SuppressChangeNotifications())
      {
        ClearItems();
        // ClearItems empties the inner store; in non-united mode the index list is cleared as well
        // so no index is left pointing at a removed item.
        if (!IsUnited) InnerIndexes.Clear();
      }

      OnItemsReset();
    }
    /// <summary>Returns whether an item is in this list.</summary>
    /// <param name="item">The item that should be checked.</param>
    public bool Contains(T item)
    {
      return IndexOf(item) >= 0;
    }
    /// <summary>Copies this list to the specified array.</summary>
    /// <param name="array">An array that the items are to be copied to.</param>
    /// <param name="arrayIndex">An index of the array where the copying should start.</param>
    public void CopyTo(T[] array, int arrayIndex)
    {
      // The count guard is needed because the ranged CopyTo rejects a count of 0 and an index of 0
      // on an empty list.
      if (Count > 0) CopyTo(0, array, arrayIndex, Count);
    }
    /// <summary>Removes the specified item from this list.</summary>
    /// <param name="item">An item that should be removed.</param>
    /// <returns>Returns whether the item was removed successfully.</returns>
    public bool Remove(T item)
    {
      int index = IndexOf(item);
      if (index < 0) return false;

      try
      {
        RemoveAt(index);
      }
      catch (Exception)
      {
        // An exception from the store is turned into false; RemoveAt has already restored the
        // index entry.
        return false;
      }

      return true;
    }

    /// <summary>Gets a value indicating whether this list is read-only.</summary>
    public abstract bool IsReadOnly { get; }

    #endregion

    #region IEnumerable<T> Members

    /// <summary>Returns an enumerator that iterates through this list.</summary>
    public IEnumerator<T> GetEnumerator()
    {
      // Count is read once, so items added while enumerating are not visited and removals can make
      // this[i] go out of range.
      int count = Count;
      for (int i = 0; i < count; i++)
        yield return this[i];
    }

    #region IEnumerable Members

    System.Collections.IEnumerator IEnumerable.GetEnumerator()
    {
      return GetEnumerator();
    }

    #endregion

    #endregion

    #endregion
  }
}
