using System;
using System.Collections.Generic;
using System.Linq;
using LorsaRa.Common.Events;

namespace LorsaRa.Common.Collections
{
    /// <summary>
    /// The list list can have sublists, but collections and ienumerables are not supported. A use case may be
    /// that list2 contains Person items (without subitems) and list1 contains Group items (which are ISubsetListBase
    /// - they store Persons, and they may have SubGroups - such a group has those persons, which are from its start
    /// to its end inclusive). What makes this class special is the Subset property, which tells which items should be
    /// visible from the substores.
    /// 
    /// For instance for list2[0], list1[3], and list1[7], setting Subset1.Start = 4 and Subset1.End = 8 means that
    /// list2[0] and list1[3] will be invisible, but list1[7] will appear first in the inner list2.
    /// </summary>
    public class HierarchicalIndexBasedSubsetList<TSubsetList, T> : TwoTypesIndexBasedList<TSubsetList, T>,
        IHierarchicalSubsetList<T>, ISubsetListBase<T>, IList<object> where TSubsetList : ISubsetListBase<T>
    {
        /// <summary>
        /// Creates an instance of type IndexBasedSubsetList. Subsets are set so that the whole list1 is included.
        /// </summary>
        /// <param name="list1">List whose sublists can have start and end indexes (Subset property). Can be null.</param>
        /// <param name="list2">List of items.</param>
        public HierarchicalIndexBasedSubsetList(IList<TSubsetList> list1, IList<T> list2)
            : base(new NotifyChangeListWithCurrent<TSubsetList>(list1, true), list2)
        { }

        /// <summary>
        /// Creates an instance of type IndexBasedSubsetList. Subsets are set so that the whole list1 is included.
        /// list1 is defaulted to empty.
        /// </summary>
        /// <param name="list2">List of items.</param>
        public HierarchicalIndexBasedSubsetList(IList<T> list2)
            : this(null, list2)
        { }

        public void CopyTo(int index, object[] array, int arrayIndex, int count)
        {
            if (count > this.Count - index)
                throw new ArgumentOutOfRangeException("count", count,
                    "So many items are not available.");

            // Visible index 0 corresponds to base index FlatStartIndex, so the copy starts from
            // the translated position.
            base.CopyTo(this.TranslateIndex(index, true), array, arrayIndex, count);
        }

        /// <summary>
        /// Returns true if index is in appropriate interval. In detail: index >= 0 &amp;&amp;
        /// [if countIsOk then index &lt;= Count else index &lt; Count]
        /// </summary>
        /// <param name="index">Any integer.</param>
        /// <param name="countIsOK">If index == Count should be considered valid.</param>
        protected bool IsValidIndex(int index, bool countIsOK)
        {
            if (countIsOK)
                return index >= 0 && index <= this.Count;
            else
                return index >= 0 && index < this.Count;
        }

        /// <summary>
        /// Throws ArgumentOutOfRangeException if index is not in appropriate range, i.e. if
        /// IsValidIndex(index, countIsOK) == false - see above.
        /// </summary>
        /// <param name="index">Index to check.</param>
        /// <param name="countIsOK">If index == Count should be considered valid.</param>
        protected void ValidateIndex(int index, bool countIsOK)
        {
            if (this.IsValidIndex(index, countIsOK))
                return;

            if (countIsOK)
                throw new ArgumentOutOfRangeException("index", index,
                    "Must be in range <0, Count>.");
            else
                throw new ArgumentOutOfRangeException("index", index,
                    "Must be in range <0, Count).");
        }

        /// <summary>
        /// Inherited from list implements list subsetting.
        /// </summary>
        /// <param name="e">EventArgs.</param>
        protected override void OnItemsChanged(IndexedItemsChangedEventArgs<int> e)
        {
            // Changes made while this class rebuilds the subset are swallowed here; without this
            // the rebuild would re-enter this handler.
            if (this.SuppressingChangeNotifications)
                return;

            IndexedItemsChangedEventArgs<int> extraChange = null;
            // translated index
            int newTIndex, oldTIndex;
            // some variables (also translated indexes)
            bool isNewTIndexValid, isOldTIndexValid;
            int lastIndex;
            ISubsetListBase<T> newItem, oldItem;
            // Each case either forwards one translated change, quits silently for an item outside
            // the visible window, or falls to Reset when a change before the window moves the
            // window.
            switch (e.Change)
            {
                case ItemsChanges.Add:
                    // e.NewIndex is a base index; subtracting FlatStartIndex gives the visible
                    // index, which is negative when the item lies before the window.
                    newTIndex = this.TranslateIndex(e.NewIndex, false);
                    // if index is valid, we adjust position info of the added item and all that...
                    // we also create the extra change notification
                    if (this.IsValidIndex(newTIndex, true))
                    {
                        // Adjusting sublist and subset indexes raises its own changes; they are
                        // suppressed so only extraChange reaches listeners.
                        using (this.SuppressChangeNotifications())
                        {
                            this.PrepareSubsetOnItemAdded(e.NewValue, newTIndex);
                        }
                        extraChange = new IndexedItemsChangedEventArgs<int>(true,
                            e.NewValue, newTIndex);
                    }
                    // else we give on on subsetted items (leave by return),
                    // but if the item is before subset start, we must reset subset
                    // because its startindex has changed
                    else if (e.NewIndex >= this.FlatStartIndex)
                        return;
                    else
                        goto case ItemsChanges.Reset;
                    break;
                case ItemsChanges.Remove:
                    oldTIndex = this.TranslateIndex(e.OldIndex, false);
                    // if index is valid, we adjust position info of the removed item and all that...
                    // we also create the extra change notification
                    if (this.IsValidIndex(oldTIndex, this._tEndIndex == int.MaxValue))
                    {
                        using (this.SuppressChangeNotifications())
                        {
                            this.PrepareSubsetOnItemRemoved(e.OldValue, oldTIndex);
                        }
                        extraChange = new IndexedItemsChangedEventArgs<int>(false,
                            e.OldValue, oldTIndex);
                    }
                    // else we give on on subsetted items (leave by return)
                    else if (e.OldIndex >= this.FlatStartIndex)
                        return;
                    // if we removed some item before start index, endindex is shifted
                    else
                        goto case ItemsChanges.Reset;
                    break;
                case ItemsChanges.Replace:
                    newTIndex = this.TranslateIndex(e.NewIndex, false);
                    // if index is valid, we adjust position info of the replaced item and all that...
                    // we also create the extra change notification
                    if (this.IsValidIndex(newTIndex, false))
                    {
                        using (this.SuppressChangeNotifications())
                        {
                            this.PrepareSubsetOnItemReplaced(e.NewValue, e.OldValue, newTIndex);
                        }
                        extraChange = new IndexedItemsChangedEventArgs<int>(e.NewValue, e.OldValue,
                             newTIndex);
                    }
                    // else we give on on subsetted items (leave by return)
                    else if (e.NewIndex >= this.FlatStartIndex)
                        return;
                    // if we replaced some item before start index, the subset must be reset
                    else
                        goto case ItemsChanges.Reset;
                    break;
                case ItemsChanges.Move:
                    newTIndex = this.TranslateIndex(e.NewIndex, false);
                    oldTIndex = this.TranslateIndex(e.OldIndex, false);
                    isNewTIndexValid = this.IsValidIndex(newTIndex, false);
                    isOldTIndexValid = this.IsValidIndex(oldTIndex, false);
                    // if both are valid, we pass through new event (handle somehow
                    // items positions within subset?)
                    if (isNewTIndexValid && isOldTIndexValid)
                    {
                        lastIndex = this.Count - 1;
                        // test one of edges: one of the indexes 0
                        if (oldTIndex == 0 || newTIndex == 0)
                        {
                            newItem = this[0] as ISubsetListBase<T>;
                            if (newItem != null && newItem.TStartIndex != 0)
                                goto case ItemsChanges.Reset;
                        }
                        // test one of edges: one of the indexes this.Count - 1
                        else if (oldTIndex == lastIndex || newTIndex == lastIndex)
                        {
                            oldItem = this[lastIndex] as ISubsetListBase<T>;
                            if (oldItem != null && oldItem.TEndIndex != oldItem.TCount - 1)
                                goto case ItemsChanges.Reset;
                        }
                        // unless reset, we pass through the event
                        extraChange = new IndexedItemsChangedEventArgs<int>(e.NewValue,
                            newTIndex, oldTIndex);
                    }
                    // else if item moved from invisible to visible area it is handled as Add,
                    // or the subset is reset if it came from before the subset start
                    else if (isNewTIndexValid)
                    {
                        // Coming from before the window shifts the window itself, so a Reset is
                        // needed rather than an Add.
                        if (e.OldIndex < this.FlatStartIndex)
                            goto case ItemsChanges.Reset;
                        goto case ItemsChanges.Add;
                    }
                    // else if item moved from visible to invisible area it is handled as Remove,
                    // or the subset is reset if it went before the subset start
                    else if (isOldTIndexValid)
                    {
                        if (e.NewIndex < this.FlatStartIndex)
                            goto case ItemsChanges.Reset;
                        goto case ItemsChanges.Remove;
                    }
                    // else we give on on subsetted items (leave by return)
                    else
                        return;
                    break;
                case ItemsChanges.Reset:
                    // some change has occured, we have to recalculate indexes of items in flat model
                    extraChange = IndexedItemsChangedEventArgs<int>.Empty;
                    using (this.SuppressChangeNotifications())
                    {
                        this.PrepareSubset();
                    }
                    break;
            }

            // extraChange stays null only when no case matched an ItemsChanges value.
            base.OnItemsChanged(extraChange);
        }

        private void PrepareSubsetOnItemAdded(object item, int index)
        {
            // implementing subset behavior
            this.ResetItemSubsetList(item);

            int itemLength = this.GetItemTCount(item);
            // changed position info of surrounding items
            var halfLen = this.Count;
            // When the visible list has more than one item, an added item at either edge takes the
            // edge role, so the neighbour's partial range is opened fully.
            if (halfLen > 1)
            {
                ISubsetListBase<T> prev;
                int subsetLength;
                if (index == 0)
                {
                    prev = this[1] as ISubsetListBase<T>;
                    if (prev != null)
                    {
                        subsetLength = prev.TStartIndex;
                        prev.TStartIndex = 0;
                        // The hidden head of the former first sublist now belongs to the visible
                        // range, so the overall start moves back by that many T items.
                        this.IncrementStartIndex(-subsetLength);
                    }
                }
                else if (index == halfLen - 1)
                {
                    prev = this[halfLen - 2] as ISubsetListBase<T>;
                    if (prev != null)
                    {
                        // The hidden tail of the former last sublist becomes visible, so it is
                        // added to the end-index growth along with the new item.
                        subsetLength = prev.TCount - 1 - prev.TEndIndex;
                        prev.TEndIndex = int.MaxValue;
                        itemLength += subsetLength;
                    }
                }
            }

            // increment the end index
            this.IncrementEndIndex(itemLength);
        }

        private void PrepareSubsetOnItemRemoved(object item, int index)
        {
            // calculating change in T length
            int itemLength = this.GetItemTCount(item);
            int count = this.Count;

            // changed position info of surrounding items
            var subsetizedItem = item as ISubsetListBase<T>;
            if (subsetizedItem != null)
            {
                int subsetLength;
                if (index == 0)
                {
                    subsetLength = subsetizedItem.TStartIndex;
                    // Moving the start changes the count the end index is checked against, so the
                    // end index is restored to keep the end position unchanged.
                    int oldTEndIndex = this._tEndIndex;
                    this.IncrementStartIndex(-subsetLength);
                    this._tEndIndex = oldTEndIndex;
                }
                // After removal Count excludes the item, so index equal to Count means the removed
                // item was the last visible one.
                if (index == count)
                {
                    subsetLength = subsetizedItem.TCount - 1 - subsetizedItem.TEndIndex;
                    itemLength += subsetLength;
                }
            }

            // increment the end index
            this.IncrementEndIndex(-itemLength);
        }

        private void PrepareSubsetOnItemReplaced(object newItem, object oldItem, int index)
        {
            // Removing then adding at the same index keeps the T start and end indexes consistent
            // for an item of a different T length.
            this.PrepareSubsetOnItemRemoved(oldItem, index);
            // newItem has the same index as oldItem, because other way the event
            // would not pass through
            this.PrepareSubsetOnItemAdded(newItem, index);
        }

        /// <summary>
        /// IList&lt;object&gt; interface - read-only, object not item of list, because
        /// packing/unpacking is used when accessed.
        /// </summary>
        public IList<object> List
        {
            get
            {
                return this;
            }
        }

        /// <summary>
        /// Returns true if item at given index is sublist.
        /// </summary>
        public bool IsItemSubsetList(int index)
        {
            return this.IsItemSubsetList(index, false);
        }

        /// <summary>
        /// If item at given index is sublist, returns it, else returns null.
        /// </summary>
        public ISubsetListBase<T> GetItemSubsetList(int index)
        {
            return this.GetItemSubsetList(index, false);
        }

        /// <summary>
        /// Returns sublist Count if item at index is sublist, else 1.
        /// </summary>
        public int GetItemTCount(int index)
        {
            return this.GetItemTCount(index, false);
        }

        public int GetItemTStartIndex(int index)
        {
            this.ValidateIndex(index, false);
            int sum_preceding = 0;
            int translatedIndex = this.TranslateIndex(index, true);
            int innerIndex;
            // The loop sums the items at base indexes before translatedIndex, so items before the
            // window count too and the result is an absolute T index.
            for (int i = 0; i < translatedIndex; i++)
            {
                innerIndex = this.GetInnerIndex(i);
                sum_preceding += this.GetItemTCount(innerIndex, true);
            }
            // Example: preceding items with T counts 2 and 3 give a sum of 5 and the item starts
            // at T index 5; a zero-length item gets the same index.
            return sum_preceding;
        }

        public int GetItemTEndIndex(int index)
        {
            // Math.Max keeps a zero-length sublist from getting an end index below its start.
            return this.GetItemTStartIndex(index) + Math.Max(0, this.GetItemTCount(index) - 1);
        }

        protected bool IsItemSubsetList(int index, bool isInnerIndex)
        {
            // Inner indexes are non-negative only for List1, so every List1 item is treated as a
            // sublist.
            return ((isInnerIndex)
                ? index
                : this.GetInnerIndex(this.TranslateIndex(index, true))) >= 0;
        }

        protected ISubsetListBase<T> GetItemSubsetList(int index, bool isInnerIndex)
        {
            int innerIndex =
                (isInnerIndex)
                ? index
                : this.GetInnerIndex(this.TranslateIndex(index, true));
            return (this.IsItemSubsetList(innerIndex, true)) ? this.GetItem(innerIndex) as ISubsetListBase<T> : null;
        }

        protected int GetItemTCount(int index, bool isInnerIndex)
        {
            return (this.IsItemSubsetList(index, isInnerIndex)) ?
                this.GetItemSubsetList(index, isInnerIndex).TCount : 1;
        }

        protected int GetItemTCount(object item)
        {
            ValidateItemType(item);
            return (item is ISubsetListBase<T>) ? (item as ISubsetListBase<T>).TCount : 1;
        }

        protected void ResetItemSubsetList(object item)
        {
            var item2 = item as ISubsetListBase<T>;
            if (item2 != null)
                item2.ResetSubset();
        }

        protected ISubsetListBase<T> ResetItemSubsetList(int index, bool isInnerIndex)
        {
            ISubsetListBase<T> item = this.GetItemSubsetList(index, isInnerIndex);
            if (item != null)
                item.ResetSubset();
            return item;
        }

        /// <summary>
        /// Index of first subelement of a sublist: from smallest sublist to largest sublist, correctly...
        /// </summary>
        public int TStartIndex
        {
            get
            {
                // Passing -1 makes EnsureSubsetRange compute TCount itself.
                this.EnsureSubsetRange(-1);
                return this._tStartIndex;
            }
            set
            {
                int tCount = this.TCount;
                // A stale range is reset first so that the new value is checked against a
                // consistent opposite bound.
                this.EnsureSubsetRange(tCount);
                this.SetSubsetIndex(value, this._tEndIndex, tCount);
            }
        }

        /// <summary>
        /// Index of last subelement of a sublist: from smallest sublist to largest sublist, correctly...
        /// </summary>
        public int TEndIndex
        {
            get
            {
                int tCount = this.TCount;
                this.EnsureSubsetRange(tCount);
                // int.MaxValue means "to the end" and is shown as TCount - 1.
                return this.GetEndIndex(this._tEndIndex, tCount);
            }
            set
            {
                int tCount = this.TCount;
                this.EnsureSubsetRange(tCount);
                this.SetSubsetIndex(this._tStartIndex, value, tCount);
            }
        }

        /// <summary>
        /// Inner (flatmodel) index of first element visible in this list.
        /// </summary>
        public int FlatStartIndex
        {
            get
            {
                // The flat model is rebuilt on every read; PrepareSubset returns early during its
                // own run.
                this.PrepareSubset();
                return this._flatStartIndex;
            }
        }

        /// <summary>
        /// Inner (flatmodel) index of last element visible in this list.
        /// </summary>
        public int FlatEndIndex
        {
            get
            {
                this.PrepareSubset();
                return this.FlatEndIndexInternal;
            }
        }

        /// <summary>
        /// Returns TEndindex - TStartIndex + 1, not something like TIndexMap.Count.
        /// </summary>
        public int SubsetCount
        {
            get
            {
                int tCount = this.TCount;
                this.EnsureSubsetRange(tCount);
                return this.GetEndIndex(this._tEndIndex, tCount) - this._tStartIndex + 1;
            }
            set
            {
                if (value < 0)
                    throw new ArgumentOutOfRangeException("SubsetCount", value, "Must be >= 0.");
                // int.MaxValue keeps the open "to the end" meaning instead of overflowing
                // _tStartIndex + value - 1.
                if (value == int.MaxValue)
                    this.TEndIndex = value;
                else
                    this.TEndIndex = this._tStartIndex + value - 1;
            }
        }

        /// <summary>
        /// Just sums TCount for each item in list (or 1 for non-sublist items).
        /// </summary>
        public int TCount
        {
            get
            {
                int tCount = 0;
                int innerIndex;
                // base.Count is used because this.Count depends on the flat model, which itself
                // reads TCount.
                int count = base.Count;
                for (int i = 0; i < count; i++)
                {
                    innerIndex = this.GetInnerIndex(i);
                    tCount += this.GetItemTCount(innerIndex, true);
                }
                return tCount;
            }
        }

        /// <summary>
        /// Resets subset indexes: TStartIndex is zero, TEndIndex is int.MaxValue.
        /// </summary>
        public void ResetSubset()
        {
            this.SetSubsetIndex(0, int.MaxValue);
        }

        /// <summary>
        /// Sets <paramref name="startIndex"/> to <see cref="TStartIndex">TStartIndex</see> and <paramref name="endIndex"/>
        /// to <see cref="TEndIndex">TEndIndex</see>.
        /// </summary>
        /// <param name="startIndex">Index is in range [0, TCount - 1] (and needs to be &lt;= endIndex + 1).</param>
        /// <param name="endIndex">Index is int.MaxValue or in range [0, TCount - 1] (and needs to be &gt;= startIndex - 1).</param>
        public void SetSubsetIndex(int startIndex, int endIndex)
        {
            this.SetSubsetIndex(startIndex, endIndex, -1);
        }

        /// <summary>
        /// Effective when working only with selected items
        /// </summary>
        /// <param name="startIndex">Start index for items counting.</param>
        /// <param name="subsetCount">Count of the items to work with.</param>
        public void SetSubsetCount(int startIndex, int subsetCount)
        {
            // Must throw ArgumentOutOfRangeException - covered by SetSubsetIndex
            this.SetSubsetIndex(startIndex, startIndex + subsetCount - 1);
        }

        #region Implementation
        protected int TranslateIndex(int index, bool fromSubset)
        {
            // fromSubset true maps a visible index to a base index; false maps back. Example:
            // FlatStartIndex 3 maps visible 0 to base 3.
            return (fromSubset) ? index + this.FlatStartIndex : index - this.FlatStartIndex;
        }

        /// <summary>
        /// Calls Reset if TCount has changed, i.e. if TStartIndex and TEndIndex
        /// are now invalid.
        /// </summary>
        /// <param name="tCount">Current TCount, based on inner list.</param>
        protected void EnsureSubsetRange(int tCount)
        {
            // it works and recursion doesn't happen
            if (tCount < 0)
                tCount = this.TCount;
            // The stored range is reset instead of throwing, because changes to the items can
            // invalidate it at any time.
            if (!this.IsValidTStartIndex(this._tStartIndex, this._tEndIndex, tCount) ||
                !this.IsValidTEndIndex(this._tStartIndex, this._tEndIndex, tCount))
            {
                this.ResetSubset();
            }
        }

        /// <summary>
        /// True if tStartIndex is in <see cref="TStartIndex">TStartIndex</see> limits,
        /// i.e. if TCount is zero and tStartIndex is zero or if
        /// TCount is positive and tStartIndex lower than TCount and tEndIndex is int.MaxValue or &gt;= tStartIndex - 1.
        /// </summary>
        /// <param name="tStartIndex">Value to check.</param>
        /// <param name="tEndIndex">End index to which we will check.</param>
        /// <param name="tCount">Current TCount (-1 if should be recalculated).</param>
        protected bool IsValidTStartIndex(int tStartIndex, int tEndIndex, int tCount)
        {
            if (tStartIndex < 0)
                return false;
            if (tCount < 0)
                tCount = this.TCount;
            if (tCount == 0)
                return tStartIndex == 0;

            // if endIndex is smaller than start index - 1... well, then it is wrong
            return tStartIndex < tCount && (tEndIndex == int.MaxValue || !(tStartIndex > tEndIndex + 1));
        }

        /// <summary>
        /// True if tEndIndex is in <see cref="TEndIndex">TEndIndex</see> limits,
        /// i.e. if tEndIndex is int.MaxValue or
        /// tEndIndex is lower that TCount and larger than tStartIndex - 1.
        /// </summary>
        /// <param name="tStartIndex">Start index to which we will check.</param>
        /// <param name="tEndIndex">Value to check.</param>
        /// <param name="tCount">Current TCount (-1 if should be recalculated).</param>
        protected bool IsValidTEndIndex(int tStartIndex, int tEndIndex, int tCount)
        {
            if (tEndIndex == int.MaxValue)
                return true;
            if (tCount < 0)
                tCount = this.TCount;

            // if endIndex is smaller than start index - 1... well, then it is wrong
            return tEndIndex < tCount && !(tStartIndex > tEndIndex + 1);
        }

        /// <summary>
        /// <para>This will set _flatStartIndex and _flatEndIndex values correctly.</para>
        /// <para>Normally TStartIndex defines visible items start, but this item may
        /// not be in base collection at all, being e.g. last but one item in the
        /// sublist. Therefore to allow for efficient collection
        /// operations (index of, ...) a flat model is introduced, which has direct
        /// correspondence with collection items and is hidden inside this object.</para>
        /// <para>This method immediately returns if flat model (FlatStartIndex,
        /// FlatEndIndex) is valid, else it tries to setup flat model of
        /// TStartIndex, TEndIndex and Subset elements.</para>
        /// <para>If TStartIndex and TEndIndex
        /// are invalid, it calls ResetSubset. Otherwise, it resets positioning
        /// info on sublists inside its subset, and iterates through items from
        /// beginning up to the TStartIndex, to be sure where Subset begins, and
        /// then also resets the items inside the subset, from beginning up to the
        /// TEndIndex, setting indexes correspondingly. Afterwards, also subset
        /// sublists at the beginning and ending are fixed, so they return right count
        /// of items.</para>
        /// <para>_flatStartIndex is set to first index for which a (non-zero size)
        /// item is visible, _flatEndIndex is set to last. If items are visible,
        /// it is normal case. If no items are visible, _flatEndIndex is -1.</para>
        /// <para>This method calls OnItemsReset() if FlatStartIndex and FlatEndIndex
        /// have changed.</para>
        /// <para>To be able to succesfully make Adds/Removes and stuff,
        /// _preparingSubset field is used, and is set to true during subset preparation. By this methods getting
        /// subset parameters stop recursion and simply wait until Flat model is prepared.</para>
        /// </summary>
        protected void PrepareSubset()
        {
            // we are preparing, so it is not neccessary to call it from somewhere else
            if (this._preparingSubset)
                return;
            // The flag stops re-entry through TStartIndex, TEndIndex and OnItemsReset, which read
            // FlatStartIndex again.
            this._preparingSubset = true;

            int tStartIndex = this.TStartIndex;
            int tEndIndex = this.TEndIndex;
            int flatStartIndex = 0, flatEndIndex = int.MaxValue;
            // An empty range (end = start - 1) shows no items, marked by flatEndIndex -1.
            if (tStartIndex > tEndIndex)
            {
                flatEndIndex = -1;
            }
            else
            {
                bool passedStartIndex = false, passedEndIndex = false;
                int innerIndex;

                using (this.SuppressChangeNotifications())
                {

                    // test if start index goes beyond the items
                    if (tStartIndex == 0)
                    {
                        passedStartIndex = true;
                        // With a zero start, the first item is already the start, so only its
                        // sublist needs its range reopened.
                        innerIndex = this.GetInnerIndex(this._flatStartIndex);
                        this.ResetItemSubsetList(innerIndex, true);
                    }
                    // found end index can be e.g. at the beggining of end collection, and
                    // unfortunately we don't know it yet, so we must reset sublist at this index
                    if (this._tEndIndex == int.MaxValue)
                    {
                        passedEndIndex = true;
                        if (this.FlatEndIndexInternal >= 0)
                        {
                            innerIndex = this.GetInnerIndex(this.FlatEndIndexInternal);
                            this.ResetItemSubsetList(innerIndex, true);
                        }
                    }

                    // The scan is needed only when a bound lies inside the items and not at their
                    // edge.
                    if (!passedStartIndex || !passedEndIndex)
                    {
                        int count = base.Count;
                        int flatModelCount = 0, moreFlatModelCount = 0;
                        for (int i = 0; i < count; i++)
                        {
                            innerIndex = this.GetInnerIndex(i);
                            ISubsetListBase<T> sub = ResetItemSubsetList(innerIndex, true);
                            moreFlatModelCount = this.GetItemTCount(innerIndex, true);
                            // flatModelCount is the T count up to and including item i, so the
                            // first item where it exceeds tStartIndex contains the start.
                            flatModelCount += moreFlatModelCount;
                            // start index in flat model is after current item, so it is in this item
                            if (!passedStartIndex && flatModelCount > tStartIndex)
                            {
                                passedStartIndex = true;
                                flatStartIndex = i;

                                if (sub != null)
                                {
                                    // flatmodelcount - moreflatmodelcount is index of item in flatmodel.
                                    // flatmodelcount - moreflatmodelcount + tstartindex is actual index of item in flatmodel
                                    int realIndexInFlatModel = flatModelCount - moreFlatModelCount;
                                    if (realIndexInFlatModel < tStartIndex)
                                        sub.TStartIndex = tStartIndex - realIndexInFlatModel;
                                }
                            }
                            if (!passedEndIndex && flatModelCount > tEndIndex)
                            {
                                passedEndIndex = true;
                                flatEndIndex = i;

                                if (sub != null)
                                {
                                    int realIndexInFlatModel = flatModelCount - 1;
                                    if (realIndexInFlatModel > tEndIndex)
                                        sub.TEndIndex = moreFlatModelCount - 1 - (realIndexInFlatModel - tEndIndex);
                                    else if (realIndexInFlatModel == tEndIndex)
                                    {
                                        // zero length items right after the end index are still included
                                        for (int j = i + 1; j < count; j++)
                                        {
                                            innerIndex = this.GetInnerIndex(j);
                                            if (this.GetItemTCount(innerIndex, true) == 0)
                                                flatEndIndex++;
                                            else
                                                break;
                                        }
                                    }
                                }
                            }
                            if (passedStartIndex && passedEndIndex)
                                break;
                        }
                    }
                } // using
            }

            // Listeners are told only when the window actually moved.
            if (this._flatStartIndex == flatStartIndex && this._flatEndIndex == flatEndIndex)
            {
                this._preparingSubset = false;
                return;
            }

            this._flatStartIndex = flatStartIndex;
            this._flatEndIndex = flatEndIndex;
            
            this.OnItemsReset();
            this._preparingSubset = false;
        }

        /// <summary>
        /// Works as public property setters, but allows full control over start and end index.
        /// </summary>
        protected void SetSubsetIndex(int startIndex, int endIndex, int tCount)
        {
            // An unchanged range raises no reset.
            if (this._tStartIndex == startIndex && this._tEndIndex == endIndex)
                return;
            // no recursion possible - methods called are without assertions
            if (tCount < 0)
                tCount = this.TCount;
            if (!this.IsValidTStartIndex(startIndex, endIndex, tCount))
                throw new ArgumentOutOfRangeException("startIndex",
                    startIndex, "Must be in range <0, Min(TCount - 1, endIndex + 1)>.");
            if (!this.IsValidTEndIndex(startIndex, endIndex, tCount))
                throw new ArgumentOutOfRangeException("endIndex", endIndex,
                    "Must be in range <startIndex - 1, TCount) or int.MaxValue.");

            this._tStartIndex = startIndex;
            this._tEndIndex = endIndex;

            // Changing the range changes which items are visible, so listeners must refresh.
            this.OnItemsReset();
        }

        private int FlatEndIndexInternal
        {
            get
            {
                // int.MaxValue means the window runs to the last base item.
                return (this._flatEndIndex == int.MaxValue) ? base.Count - 1 : this._flatEndIndex;
            }
        }
        private int GetEndIndex(int endIndex, int tCount)
        {
            if (tCount < 0)
                tCount = this.TCount;
            if (endIndex == int.MaxValue)
                return tCount - 1;
            else
                return endIndex;
        }

        #region Incrementing and wrapping start and end indexes
        private void IncrementStartIndex(int increment)
        {
            if (increment == 0)
                return;
            int tsi;
            try
            {
                tsi = checked(this._tStartIndex + increment);
            }
            catch (OverflowException)
            {
                // On overflow the start is clamped to just past the end (empty range) or to zero.
                if (increment > 0)
                    tsi = this._tEndIndex + 1;
                else
                    tsi = 0;
            }
            if (tsi < 0) // by wrapping, can happen
                tsi = 0;
            this.TStartIndex = tsi;
        }

        private void IncrementEndIndex(int increment)
        {
            // An open end moves with the items by itself, so it is never incremented.
            if (increment == 0 || this._tEndIndex == int.MaxValue)
                return;
            int tei;
            try
            {
                tei = checked(this._tEndIndex + increment);
            }
            catch (OverflowException)
            {
                if (increment > 0)
                    tei = int.MaxValue;
                else
                    tei = this._tStartIndex - 1;
            }
            // The end is kept at least start - 1 so the range stays valid, at worst empty.
            if (tei < this._tStartIndex - 1) // by wrapping, can happen
                tei = this._tStartIndex - 1;
            this.TEndIndex = tei;
        }
        #endregion
        #endregion

        #region IList<object> members
        public int IndexOf(object item)
        {
            int index = base.IndexOf(item);
            if (index >= 0)
            {
                // Items found outside the window count as absent.
                if (index < this.FlatStartIndex || index > this.FlatEndIndexInternal)
                    index = -1;
                else
                    index = this.TranslateIndex(index, false);
            }
            return index;
        }

        public void Insert(int index, object item)
        {
            this.ValidateIndex(index, true);
            int baseIndex = this.TranslateIndex(index, true);
            base.Insert(baseIndex, item);
        }

        public void RemoveAt(int index)
        {
            this.ValidateIndex(index, false);
            object item = this[index];
            int baseIndex = this.TranslateIndex(index, true);
            base.RemoveAt(baseIndex);
        }

        public object this[int index]
        {
            // no packing will be used - no unpacking is possible
            get
            {
                this.ValidateIndex(index, false);
                return base[this.TranslateIndex(index, true)];
            }
            set
            {
                this.ValidateIndex(index, false);
                object oldValue = this[index];
                int baseIndex = this.TranslateIndex(index, true);
                base[baseIndex] = value;
            }
        }

        #region ICollection<object> members
        public void Add(object item)
        {
            int tIndex;
            if (this.IsUnited)
            {
                // add as last: it must differentiate for each subelement now
                tIndex = this.GetLastUnitedIndexInSubstore(item) + 1;
                tIndex = this.TranslateIndex(tIndex, false);
            }
            else
            {
                tIndex = this.Count;
                // no translations needed
            }
            this.Insert(tIndex, item);
        }

        public void Clear()
        {
            using (this.SuppressChangeNotifications())
            {
                int i = 0;
                // When everything is visible a plain clear is enough; otherwise only visible base
                // items are removed, from the back so earlier indexes stay valid.
                if (this.SubsetCount == this.TCount)
                {
                    base.Clear();
                }
                else
                {
                    int index = this.FlatStartIndex;
                    int max = this.FlatEndIndexInternal;
                    for (i = max; i >= index; i--)
                        base.RemoveAt(i);
                }
                i = this._tStartIndex;
                // The range collapses to empty at the old start, unless it was open-ended.
                this.SetSubsetIndex(i, (this._tEndIndex == int.MaxValue) ? int.MaxValue : i - 1);
            }
            this.OnItemsReset();
        }

        public bool Contains(object item)
        {
            return this.IndexOf(item) >= 0;
        }

        public void CopyTo(object[] array, int arrayIndex)
        {
            if (this.Count > 0) this.CopyTo(0, array, arrayIndex, this.Count);
        }

        public int Count
        {
            get
            {
                return -this.FlatStartIndex + this.FlatEndIndexInternal + 1;
            }
        }

        public bool Remove(object item)
        {
            int index = this.IndexOf(item);
            if (index < 0)
                return false;
            else
            {
                // Remove reports failure as false rather than throwing.
                try { this.RemoveAt(index); }
                catch (Exception)
                {
                    return false;
                }
                return true;
            }
        }

        #region IEnumerable<object> and IEnumerable members
        public IEnumerator<object> GetEnumerator()
        {
            // Bounds are read once, so changes during enumeration are not reflected.
            int start = this.FlatStartIndex;
            int end = this.FlatEndIndexInternal;
            for (int i = start; i <= end; i++)
                yield return base[i];
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }
        #endregion
        #endregion
        #endregion

        #region Fields

        private int _tStartIndex;
        /// <summary>
        /// int.MaxValue marks an open range that follows the item count.
        /// </summary>
        private int _tEndIndex = int.MaxValue;

        // flatmodel indexes...
        private int _flatStartIndex = 0;
        private int _flatEndIndex = int.MaxValue;

        // some infinite loop prevention...
        private bool _preparingSubset = false;
        #endregion
    }
}
