/*
 * Read-only list that exposes Count items from an IItemsProvider but fetches them lazily in
 * fixed-size pages. Pages maps a page index to its item array, and a null value marks a page that
 * has been requested but not yet filled. The indexer goes through GetItem and EnsurePage. In this
 * class LoadPage and GetCount call the provider synchronously, and subclasses override them to
 * load later. GetItem falls back to the provider's default item whenever no data is available.
 * Item 0 is cached separately, every mutating list member throws NotSupportedException, and Cancel
 * replaces the CancellationTokenSource passed to provider calls.
 */
using LorsaRa.Common.Events;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace LorsaRa.Common.Collections.Virtualization
{
    public class VirtualizingCollection<T> : NotifyPropertyChange, IList, IEnumerable<T>, IDisposable
    {
        /// <summary>
        /// Used by the one-argument constructor and whenever a page size below 1 is given.
        /// </summary>
        public static int DefaultPageSize = 100;

        public VirtualizingCollection(IItemsProvider<T> itemsProvider, int pageSize)
        {
            ValidationHelper.ValidateNonNullArgument(itemsProvider, nameof(itemsProvider));

            ItemsProvider = itemsProvider;
            // Example: with the default of 100, a pageSize of 0 or -5 becomes 100.
            PageSize = pageSize < 1 ? DefaultPageSize : pageSize;
            _cancellationTokenSource = new CancellationTokenSource();
        }

        public VirtualizingCollection(IItemsProvider<T> itemsProvider)
            : this(itemsProvider, DefaultPageSize)
        {
            _cancellationTokenSource = new CancellationTokenSource();
        }

        #region PageLoaded Event

        /// <summary>
        /// Raised when a new page has been successfully retrieved
        /// and loaded into memory
        /// </summary>
        public event EventHandler<PageLoadedEventArgs<T>> PageLoaded;

        #endregion

        #region Properties

        /// <summary>
        /// -1 means the count has not been loaded, or has been invalidated.
        /// </summary>
        public bool IsCountInvalid => _count < 0;

        /// <summary>
        /// True only while DoCancel runs inside Cancel.
        /// </summary>
        public bool IsCanceling { get; private set; }

        protected Dictionary<int, T[]> Pages { get; } = new Dictionary<int, T[]>();
        protected CancellationTokenSource CancellationTokenSource => _cancellationTokenSource;

        public void Cancel()
        {
            IsCanceling = true;
            DoCancel();

            IsCanceling = false;
        }

        /// <summary>
        /// Gets the number of items to fetch per request
        /// </summary>
        public int PageSize { get; }

        /// <summary>
        /// Gets page index of the currently loaded (or being loading) page
        /// </summary>
        public int CurrentPageIndex { get; protected set; }

        /// <summary>
        /// Yields the items of filled pages in dictionary order and skips placeholders. Pages are
        /// not sorted by index.
        /// </summary>
        public IEnumerable<T> LoadedItems
        {
            get
            {
                foreach (var page in Pages.Values)
                {
                    if (page != null)
                    {
                        foreach (var item in page)
                            yield return item;
                    }
                }
            }
        }

        public virtual bool IsFullyLoaded
        {
            get
            {
                // Reading Count loads the count first if it is unknown.
                if (Count == 0)
                    return true;

                var count = Count;
                var pageCount = count / PageSize;
                if (count % PageSize > 0)
                    pageCount++;

                // Every page must be present and non-null. Example: Count 250 with PageSize 100
                // needs 3 filled pages.
                if (Pages.Count == pageCount)
                {
                    return Pages.Values.All(p => p != null);
                }

                return false;
            }
        }

        private int _count = -1;

        #endregion

        public bool ContainsOnCurrentPage(T item)
        {
            // Returns false if the current page's key is not in Pages, for example after a cancel.
            return CurrentPageIndex >= 0 && Pages.TryGetValue(CurrentPageIndex, out var page) ? Helper.Contains(page, item, null) : false;
        }

        #region Members

        /// <summary>
        /// Disposing only cancels outstanding provider calls through Cancel.
        /// </summary>
        public void Dispose()
        {
            Cancel();
        }

        /// <summary>
        /// Loads everything synchronously with one GetRange call. Reading Count fetches the count
        /// first if it is still unknown.
        /// </summary>
        public virtual void LoadAllItems()
        {
            if (IsFullyLoaded)
                return;

            if (Pages.Count > 0)
                Pages.Clear();

            var items = ItemsProvider.GetRange(0, Count, CancellationTokenSource.Token);
            FillPages(items);
        }

        public virtual void Invalidate()
        {
            // The next Count access reloads the count, and no page counts as current.
            _count = CurrentPageIndex = -1;
            // Drops the cached first item, so index 0 is read from page 0 again.
            _hasFirstItem = false;

            Pages.Clear();
            ItemsProvider.Invalidate();
        }

        /// <summary>
        /// With canLoad false no load is triggered, so items of missing pages come back as the
        /// default item.
        /// </summary>
        public T GetItem(int index, bool canLoad)
        {
            ValidateIndex(index);

            if (index == 0 && _hasFirstItem)
                return FirstItem;

            // Example: PageSize 100 and index 234 give page 2, offset 34.
            var pageIndex = GetPageIndex(index);
            var pageOffset = GetPageOffset(index);

            // In this class EnsurePage fills the page before returning. The asynchronous subclass
            // leaves a null placeholder instead.
            if (canLoad)
                EnsurePage(pageIndex);

            if (Pages.TryGetValue(pageIndex, out var page))
            {
                try
                {
                    // We allow to request an item whose page has not been loaded yet (default item is returned)
                    if (page != null)
                        return page[pageOffset];
                    else
                        return ItemsProvider.GetDefaultItem(CancellationTokenSource.Token);
                }
                catch (Exception ex)
                {
                    // It can occur for example if we clear page => meanwhile something would want item at position pageOffset
                    ApplicationLog.Instance.AddException(ex);

                    // Normally it should be corrected with a new call to get new item to display
                    return ItemsProvider.GetDefaultItem(CancellationTokenSource.Token);
                }
            }

            return ItemsProvider.GetDefaultItem(CancellationTokenSource.Token);
        }

        public int GetPageIndex(int itemIndex)
        {
            return (itemIndex / PageSize);
        }

        public int GetPageOffset(int itemIndex)
        {
            return itemIndex % PageSize;
        }

        #endregion

        #region ICollection<T> Members

        public void Add(T item)
        {
            throw new NotSupportedException();
        }

        public void Clear()
        {
            throw new NotSupportedException();
        }

        public bool Contains(T item)
        {
            foreach (var page in Pages.Values)
            {
                if (page != null && Helper.Contains(page, item, null))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// The getter loads the count lazily when it is -1. The base GetCount assigns it through
        /// the setter, while the asynchronous override sets the ref to 0 and assigns the real value
        /// later.
        /// </summary>
        public int Count
        {
            get
            {
                if (_count == -1)
                    GetCount(ref _count);

                return _count;
            }
            protected set => SetValue(nameof(Count), _count != value, value, ref _count, false);
        }

        #endregion

        #region IEnumerable<T> Members

        /// <summary>
        /// Enumeration never loads pages, so unloaded positions yield the default item. Count is
        /// re-read on every step.
        /// </summary>
        public IEnumerator<T> GetEnumerator()
        {
            for (var i = 0; i < Count; i++)
            {
                yield return GetItem(i, false);
            }
        }

        #endregion

        #region IList<T> Members

        /// <summary>
        /// Checks the cached first item by reference, then the current page, then every page in
        /// dictionary order. Example: offset 7 on page 3 with PageSize 100 returns 307.
        /// </summary>
        public int IndexOf(T item)
        {
            // We will optimize searching of first element
            if (_hasFirstItem && ReferenceEquals(item, _firstItem))
                return 0;

            // The current page is searched first to avoid scanning every page.
            int commandIndex = IndexOfOnCurrentPage(item);

            var pageIndex = 0;
            if (commandIndex != -1)
            {
                // Item is in current page, so index on page equal to index in page
                pageIndex = CurrentPageIndex;
            }
            else
            {
                // we have to look throw all pages
                foreach (var pair in Pages)
                {
                    pageIndex = pair.Key;
                    var items = pair.Value;
                    // Placeholder pages are skipped, and commandIndex stays -1 for them.
                    if (items != null)
                        commandIndex = Array.IndexOf(items, item);

                    if (commandIndex != -1)
                        break;
                }
            }

            if (commandIndex != -1)
            {
                // index of page with result * PageSize + indexOnPage = real index in collection;
                return (pageIndex * PageSize) + commandIndex;
            }

            return -1;
        }

        public int IndexOfOnCurrentPage(T item)
        {
            // While CurrentPageIndex is -1 there is no such key, so -1 is returned.
            if (Pages.TryGetValue(CurrentPageIndex, out var items))
            {
                if (!TypeHelper.IsNull(items))
                    return Array.IndexOf(items, item);
                else
                    return -1;
            }
            else
                return -1;
        }

        public void Insert(int index, T item)
        {
            throw new NotSupportedException();
        }

        public bool IsFixedSize => false;

        public bool Remove(T item)
        {
            throw new NotSupportedException();
        }

        public void RemoveAt(int index)
        {
            throw new NotSupportedException();
        }

        #endregion

        #region ICollection<T> Members

        /// <summary>
        /// Copies through enumeration, so unloaded positions become default items. The array needs
        /// room for Count items starting at arrayIndex.
        /// </summary>
        public void CopyTo(T[] array, int arrayIndex)
        {
            foreach (var item in this)
                array[arrayIndex++] = item;
        }

        public bool IsReadOnly => true;

        #endregion

        #region ICollection Members

        public bool IsSynchronized => false;

        public object SyncRoot => this;

        #endregion

        #region Overrides

        public T this[int index]
        {
            // Reading through the indexer loads a missing page, unlike enumeration.
            get => GetItem(index, true);
            set => throw new NotSupportedException();
        }

        #region IList Members

        int IList.Add(object value)
        {
            throw new NotSupportedException();
        }

        bool IList.Contains(object value)
        {
            // Unlike IList.IndexOf, this cast is not preceded by a type check.
            return Contains((T)value);
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        int IList.IndexOf(object value)
        {
            if (value is T)
                return IndexOf((T)value);

            return -1;
        }

        void IList.Insert(int index, object value)
        {
            throw new NotSupportedException();
        }

        void IList.Remove(object value)
        {
            throw new NotSupportedException();
        }

        #endregion

        #region ICollection Members

        void ICollection.CopyTo(Array array, int index)
        {
            foreach (var item in this)
                array.SetValue(item, index++);
        }

        #endregion

        #region Virtualization Members

        protected IItemsProvider<T> ItemsProvider { get; }

        /// <summary>
        /// A count of 0 counts as loaded. Only -1 means unknown.
        /// </summary>
        protected bool IsCountLoaded => _count >= 0;

        /// <summary>
        /// This class loads the count synchronously, so no count load is ever in progress.
        /// </summary>
        protected virtual bool IsLoadingCount => false;

        #endregion

        #region IList Members

        object IList.this[int index]
        {
            get => this[index];
            set => throw new NotSupportedException();
        }

        #endregion
        #endregion

        #region Helper Methods

        /// <summary>
        /// The ref parameter is not used here. The setter updates _count and raises the change
        /// notification.
        /// </summary>
        protected virtual void GetCount(ref int count)
        {
            Count = ItemsProvider.GetCount(CancellationTokenSource.Token);
        }

        protected virtual void LoadPage(int pageIndex)
        {
            // Example: page 2 with PageSize 100 fetches items 200 to 299 before returning.
            FillPage(pageIndex, ItemsProvider.GetRange(pageIndex * PageSize, PageSize, CancellationTokenSource.Token));
        }

        protected void FillPage(int pageIndex, T[] data)
        {
            // Filling a non-empty page 0 also refreshes the cached first item used by GetItem and
            // IndexOf.
            if (pageIndex == 0 && !Helper.IsNullOrEmpty(data))
                FirstItem = data[0];

            // Overwrites any null placeholder left by EnsurePage.
            Pages[pageIndex] = data;

            if (!TypeHelper.IsNull(PageLoaded))
                PageLoaded(this, new PageLoadedEventArgs<T>(pageIndex, data));
        }

        protected void FillPages(T[] data)
        {
            // Example: 250 items with PageSize 100 gives ceil(2.5) = 3 pages, and the last holds
            // 50 items.
            var pages = (int)Math.Ceiling(((double)data.Length) / PageSize);

            // fill up pages
            for (var i = 0; i < pages; i++)
            {
                int page = i;
                var start = page * PageSize;
                var length = PageSize;
                if (start + length > data.Length)
                    length = data.Length - start;

                var pageData = new T[length];
                Array.Copy(data, start, pageData, 0, length);

                Pages.Remove(page);
                FillPage(page, pageData);
            }
        }

        /// <summary>
        /// Returns true if the page is already present, even as a placeholder, and false when a
        /// load has just been started.
        /// </summary>
        protected bool EnsurePage(int pageIndex)
        {
            if (Pages.ContainsKey(pageIndex))
                return true;

            // CurrentPageIndex tracks the most recently requested missing page, which IndexOf and
            // ContainsOnCurrentPage search first.
            CurrentPageIndex = pageIndex;

            // The placeholder is set before LoadPage so that a repeated request for the same page
            // does not start a second load.
            Pages[pageIndex] = null;
            LoadPage(pageIndex);

            return false;
        }

        protected void ClearPages()
        {
            Pages.Clear();
        }

        protected void ValidateIndex(int index)
        {
            if (index < 0)
                throw new IndexOutOfRangeException(string.Format("Index can`t be negative: {0}", index));

            // The upper bound is checked only when the count is known and not loading, so indexes
            // are not rejected against a provisional count.
            if (!IsCountInvalid && !IsLoadingCount && index >= Count)
                throw new IndexOutOfRangeException(string.Format("Index has to be smaller than number of items in collection. Index: {0}, Count: {1}", index, Count));
        }

        /// <summary>
        /// Only resets the field, with no change notification. The next Count access reloads the
        /// count.
        /// </summary>
        protected void InvalidateCount()
        {
            _count = -1;
        }

        protected virtual void DoCancel()
        {
            var newSource = new CancellationTokenSource();
            // The exchange is atomic, so the property always returns a source. Tokens captured
            // earlier from the old source report cancellation after the Cancel call below.
            var oldSource = Interlocked.Exchange(ref _cancellationTokenSource, newSource);

            if (!TypeHelper.IsNull(oldSource))
            {
                oldSource.Cancel();
                oldSource.Dispose();
            }
        }

        #endregion

        private T FirstItem
        {
            get => _firstItem;
            // Setting the value marks the cache valid. Invalidate clears the flag.
            set { _firstItem = value; _hasFirstItem = true; }
        }

        private bool _hasFirstItem;
        private T _firstItem;

        private CancellationTokenSource _cancellationTokenSource;
    }

    #region Helpers

    /// <summary>
    /// Arguments for page loaded event
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class PageLoadedEventArgs<T> : EventArgs
    {
        public PageLoadedEventArgs(int pageIndex, IEnumerable<T> data)
        {
            _pageIndex = pageIndex;
            _data = data;
        }

        public int PageIndex => _pageIndex;
        public IEnumerable<T> Data => _data;

        private readonly int _pageIndex;
        private readonly IEnumerable<T> _data;
    }
    #endregion
}
