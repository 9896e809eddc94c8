using LorsaRa.Common;
using System;
using System.Collections;
using System.Collections.Generic;

namespace LorsaRa.Common.Collections
{
	/// <summary>
	/// Implementation of <see cref="IListView{T}"/> that provides to optionally/virtually sort/filter items.
	/// </summary>
	/// <remarks>
	/// List of items to sort/filter can be shared between
	/// more instances of this class, because manages only
	/// indexes to inner list.
	/// </remarks>
	public class IndexListView<T> : IListView<T>
	{
        private IList<T> _list;
        private bool _listIsShared;
        private List<int> _innerIndexes;

        public IndexListView(IList<T> list, bool listIsShared)
            : this(list, listIsShared, null)
        { }

        /// <summary>
        /// United mode means the view shows List in its own order and ignores _innerIndexes.
        /// </summary>
        private bool _isUnited = true;
        public IndexListView(IList<T> list, bool listIsShared, IEnumerable<int> innerIndexes)
        {
            if (list == null)
                list = new List<T>();
            _list = list;
            // Passing explicit indexes starts the view in non-united mode with a private copy of
            // those indexes.
            _isUnited = innerIndexes == null;
            if (_isUnited)
                _innerIndexes = new List<int>();
            else
                _innerIndexes = new List<int>(innerIndexes);
            ListIsShared = listIsShared;
        }

        public IndexListView()
            : this(null, false)
        { }

        public IList<T> List
		{
            get { return _list; }
        }

        /// <summary>
        /// Gets or sets if list of <see cref="List"/> is shared with other <see cref="IndexListView{T}"/> instances.
        /// </summary>
        public bool ListIsShared
        {
            get { return _listIsShared; }
            set
            {
                _listIsShared = value;
            }
        }

        /// <summary>
        /// Gets the inner indexes list.
        /// </summary>
        /// <value>The indexes.</value>
        public IList<int> InnerIndexes
        {
            get { return _innerIndexes; }
        }

        /// <summary>
        /// Is a value indicating if are items in united mode.
        /// </summary>
        public bool IsUnited
        {
            get { return _isUnited; }
            set { _isUnited = value; }
        }

        /// <summary>
        /// Gets count of items in united mode.
        /// </summary>
        public int UnitedCount
        {
            get { return List.Count; }
        }

        /// <summary>
        /// Gets index to inner list.
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        public int GetInnerIndex(int index)
        {
            // Only the lower bound is checked here; the upper bound is left to the list indexer.
            if (index < 0)
                throw new ArgumentOutOfRangeException("index", index, "Must be in the range <0, Count).");
            if (IsUnited)
                return index;
            return InnerIndexes[index];
        }

        /// <summary>
        /// Gets the index of the item with the inner-list index.
        /// </summary>
        /// <param name="innerIndex"></param>
        /// <returns></returns>
        public int GetIndex(int innerIndex)
        {
            if (IsUnited)
            {
                int index = innerIndex;
                // In united mode, position and inner index are the same, so only the range is
                // checked.
                if (index < 0 || index >= UnitedCount)
                    return -1;
                return index;
            }

            // This returns the first view position that points at innerIndex, or -1 if none does.
            return InnerIndexes.IndexOf(innerIndex);
        }

        /// <summary>
        /// Copies the text items to a one-dimensional array.
        /// </summary>
        /// <param name="index">The zero-based starting index of the copy operation.</param>
        /// <param name="array">The array to which to copy the items.</param>
        /// <param name="arrayIndex">The zero-based index into the destination array at which the copying begins.</param>
        /// <param name="count">The count of items to copy.</param>
        public void CopyTo(int index, T[] array, int arrayIndex, int count)
        {
            if (index < 0)
                throw new ArgumentOutOfRangeException("index", index, "Must be >= 0.");
            if (index >= Count)
                throw new ArgumentOutOfRangeException("index", index, "Must be < Count.");
            if (count <= 0)
                throw new ArgumentOutOfRangeException("count", count, "Must be > 0.");
            if (count > Count - index)
                throw new ArgumentOutOfRangeException("count", count, "So many items are not available.");

            if (array == null)
                throw new ArgumentNullException("array");
            if (array.Rank != 1)
                throw new ArgumentException("Must be one dimensional.", "array");
            if (arrayIndex < 0)
                throw new ArgumentOutOfRangeException("arrayIndex", arrayIndex, "Must be >= 0.");
            if (array.Length - arrayIndex < count)
                throw new ArgumentException("Does not have enough space.", "array");
            
            for (int i = 0; i < count; ++i)
                array[arrayIndex + i] = this[index + i];
		}
        
        /// <summary>
        /// Sorts the elements in a range of elements in the list using the specified comparer.
        /// </summary>
        /// <param name="index">The zero-based starting index of the range to sort.</param>
        /// <param name="count">The length of the range to sort.</param>
        /// <param name="comparison">comparison</param>
        public void Sort(int index, int count, Comparison<T> comparison)
        {
            // Sorting needs a real index list, so united mode is first turned into an explicit
            // identity list.
            UniteInnerIndexesIfUnited();
            _innerIndexes.Sort(index, count, GetInnerIndexComparer(comparison));
        }

        /// <summary>
        /// Sorts the elements in a entire items.
        /// </summary>
        /// <param name="comparison">comparison</param>
        public void Sort(Comparison<T> comparison)
        {
            UniteInnerIndexesIfUnited();
            _innerIndexes.Sort(GetInnerIndexComparison(comparison));
        }

        /// <summary>
        /// Removes the items that not match the filter conditions.
        /// </summary>
        /// <param name="index">The zero-based starting index to filter.</param>
        /// <param name="count">The count of items to filter.</param>
        /// <param name="filter">Filter conditions.</param>
        public void Filter(int index, int count, Predicate<T> filter)
        {
            if (filter == null)
                throw new ArgumentNullException("filter");

            UniteInnerIndexesIfUnited();
            // Walking backwards keeps the positions still to be visited valid while entries are
            // removed.
            for (int i = index + count - 1; i >= index; --i)
            {
                var item = this[i];
                if (!filter(item))
                    _innerIndexes.RemoveAt(i);
            }
        }

        /// <summary>
        /// Removes the all items that not match the filter conditions.
        /// </summary>
        /// <param name="filter">Filter conditions.</param>
        public void Filter(Predicate<T> filter)
        {
            Filter(0, Count, filter);
        }

        /// <summary>
        /// Unite all items.
        /// </summary>
        /// <returns></returns>
        public void UniteInnerIndexes()
        {
            // This rebuilds an identity map 0..UnitedCount-1. For a list of 3 items it gives {0,
            // 1, 2}.
            _innerIndexes.Clear();
            int unitedCount = UnitedCount;
            _innerIndexes.Capacity = unitedCount;
            for (int i = 0; i < unitedCount; ++i)
                _innerIndexes.Add(i);
        }

		#region IList<T>
		/// <summary>
		/// Determines the index of a specific item in the <see cref="IListView{T}"/>.
		/// </summary>
		/// <param name="item">The object to locate in the <see cref="IList"/></param>
		/// <returns>The index of item if found in the list; otherwise, -1.</returns>
		public int IndexOf(T item)
        {
            int count = Count;
            // The search runs from the end, so with duplicates this returns the last matching
            // position, not the first.
            for (int i = count - 1; i >= 0; --i)
                if (EqualityComparer<T>.Default.Equals(this[i], item))
                    return i;
            
            return -1;
        }

        public void Insert(int index, T item)
        {
            UniteInnerIndexesIfUnited();

            // If the item already exists in List, the view only adds another reference to it
            // instead of adding a copy.
            int innerIndex = List.IndexOf(item);
            if (innerIndex < 0)
            {
                // A placeholder keeps the view position reserved while the item is appended. If
                // appending throws, the placeholder is removed again.
                InnerIndexes.Insert(index, int.MinValue);
                try
                {
                    // New items always go to the end of List, so existing inner indexes keep their
                    // meaning.
                    innerIndex = UnitedCount;
                    List.Insert(innerIndex, item);
                    InnerIndexes[index] = innerIndex;
                }
                catch (Exception)
                {
                    InnerIndexes.RemoveAt(index);
                    throw;
                }
            }
            else
                InnerIndexes.Insert(index, innerIndex);
        }
        
		/// <summary>
		/// Removes the item at a specified index.
		/// </summary>
		/// <param name="index">The zero-based index of the item to remove.</param>
		public void RemoveAt(int index)
        {
            int innerIndex = GetInnerIndex(index);
            
            // With a shared list, united mode is dropped so that the item leaves only this view,
            // not List.
            if (ListIsShared)
                UniteInnerIndexesIfUnited();
            if (!IsUnited)
                InnerIndexes.RemoveAt(index);

            if (!ListIsShared)
                if (!InnerIndexes.Contains(innerIndex))     //Only if there no index link to removed item
                {
                    try
                    {
                        List.RemoveAt(innerIndex);
                        // After List.RemoveAt, later items shift down by one. With 2 removed,
                        // index 3 becomes 2 and index 5 becomes 4.
                        if (!IsUnited)
                            for (int i = InnerIndexes.Count - 1; i >= 0; --i)
                            {
                                int tmpInnerIndex = InnerIndexes[i];
                                if (tmpInnerIndex > innerIndex)
                                    InnerIndexes[i] = tmpInnerIndex - 1;
                            }
                    }
                    catch (Exception)
                    {
                        // The view entry removed earlier is restored so the view stays consistent
                        // with List.
                        if (!IsUnited)
                            InnerIndexes.Insert(index, innerIndex);
                        throw;
                    }
                }
        }

        /// <summary>
        /// Gets or sets the item value at the specified index in view.
        /// </summary>
        /// <param name="index">Index in view.</param>
        /// <returns></returns>
        public T this[int index]
		{
			get
			{
                return List[GetInnerIndex(index)];
			}
			set
			{
                int innerIndex = GetInnerIndex(index);
                List[innerIndex] = value;
			}
		}
        #endregion

        #region ICollection<T> Members
        /// <summary>
        /// Gets the number of elements contained in the <see cref="IListView{T}"/>.
        /// </summary>
        public int Count
        {
            get
            {
                return IsUnited ? UnitedCount : InnerIndexes.Count;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the <see cref="IListView{T}"/> is read-only.
        /// </summary>
        public bool IsReadOnly
        {
            get { return List.IsReadOnly; }
        }

        /// <summary>
        /// Adds an item to the <see cref="IListView{T}"/>.
        /// </summary>
        /// <param name="item">The object to add to the <see cref="IListView{T}"/>.</param>
        public void Add(T item)
        {
            Insert(Count, item);
        }

        public void Clear()
        {
            // A shared list stays untouched; the view switches to explicit indexes, and clearing
            // them leaves it empty.
            if (ListIsShared) //if list is shared, it cannot be cleared
                IsUnited = false;
            else
                List.Clear();

            if (!IsUnited)
                InnerIndexes.Clear();
        }

		/// <summary>
		/// Determines whether the <see cref="IListView{T}"/> contains a specific value.
		/// </summary>
		/// <param name="item">The object to locate in the <see cref="IListView{T}"/>.</param>
		/// <returns>true if the <see cref="IList"/> contains an item with the specified value; otherwise, false.</returns>
		public bool Contains(T item)
        {
            return IndexOf(item) >= 0;
        }

		/// <summary>
		/// Copies the elements of the <see cref="IListView{T}"/> to an <see cref="Array"/>, starting at a particular <see cref="Array"/> index.
		/// </summary>
        /// <param name="array">The one-dimensional <see cref="Array"/> that is the destination of the elements copied from <see cref="IListView{T}"/>. The <see cref="Array"/> must have zero-based indexing.</param>
        /// <param name="arrayIndex">The zero-based index in array at which copying begins.</param>
		public void CopyTo(T[] array, int arrayIndex)
        {
            if (Count == 0)
                return;
            CopyTo(0, array, arrayIndex, Count);
        }

		/// <summary>
		/// Removes the first occurrence of a specific object from the <see cref="IListView{T}"/>.
		/// </summary>
		/// <param name="item">The object to remove from the <see cref="IList"/>.</param>
		public bool Remove(T item)
        {
            int index = IndexOf(item);
            if (index < 0)
                return false;
			try
			{
                RemoveAt(index);
			}
            catch (Exception)
            {
                // Any failure during removal is reported as false instead of rethrown.
                return false;
            }

            return true;
		}
        #endregion

        #region IEnumerable<T>
        /// <summary>
        /// Returns an enumerator that iterates through the collection.
        /// </summary>
		public IEnumerator<T> GetEnumerator()
        {
            // Count is read once, so changes during enumeration are not picked up by the loop
            // bound.
            for (int count = Count, i = 0; i < count; ++i)
                yield return this[i];
		}
		IEnumerator IEnumerable.GetEnumerator()
		{
			return this.GetEnumerator();
        }
        #endregion

        #region ICloneable Members
        /// <summary>
        /// Creates a new object that is a copy of the current instance.
        /// </summary>
        /// <returns></returns>
        object ICloneable.Clone()
        {
            return DoClone();
        }
        #endregion
        /// <summary>
        /// Work with data
        /// </summary>

        protected IComparer<int> GetInnerIndexComparer(Comparison<T> comparison)
        {
            if (comparison == null)
                return null;
            return GetInnerIndexComparison(comparison).ToComparer();
        }

        protected Comparison<int> GetInnerIndexComparison(Comparison<T> comparison)
        {
            if (comparison == null)
                return null;
            // The returned comparison works on inner indexes by comparing the items they point to
            // in List.
            return (xInnerIndex, yInnerIndex) =>
            {
                T x = List[xInnerIndex];
                T y = List[yInnerIndex];
                return comparison(x, y);
            };
        }

        protected bool UniteInnerIndexesIfUnited()
        {
            if (!IsUnited)
                return false;
            UniteInnerIndexes();
            // After this step the view uses explicit indexes even though they still match List one
            // to one.
            IsUnited = false;
            return true;
        }

        protected virtual object DoClone()
        {
            IndexListView<T> clone = MemberwiseClone() as IndexListView<T>;
            // The index list is always copied. List itself is copied only when it is not shared; a
            // shared list stays common to both views.
            clone._innerIndexes = new List<int>(_innerIndexes);
            if (!ListIsShared)
                clone._list = Helper.Clone(_list);

            return clone;
        }
    }
}
