/*
 * Extends the paged virtualizing collection so that the item count and each page are fetched on a
 * loading TaskScheduler and applied on a UI TaskScheduler. Requesting an unloaded page leaves a
 * null placeholder in Pages and queues a PageLoader. Page loaders start only once the count is
 * known. The first page request made while the count is unknown starts a single CountLoader, and
 * its callback sets Count and starts every queued loader. A finished page is filled and raises one
 * Replace event per item. Cancel swaps the token source, drops the placeholders of pending pages
 * and invalidates an in-flight count, and IsLoading reflects whether any loader is still
 * outstanding.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Threading;
using System.Threading.Tasks;

namespace LorsaRa.Common.Collections.Virtualization
{
    public class AsyncVirtualizingCollection<T> : VirtualizingCollection<T>, INotifyCollectionChanged
    {
        /// <summary>
        /// Provider calls run on loadingScheduler. The completion callbacks that change Pages and
        /// Count and raise CollectionChanged run on uiScheduler.
        /// </summary>
        public AsyncVirtualizingCollection(IItemsProvider<T> itemsProvider, TaskScheduler loadingScheduler, TaskScheduler uiScheduler, int pageSize)
            : base(itemsProvider, pageSize)
        {
            ValidationHelper.ValidateNonNullArgument(loadingScheduler, nameof(loadingScheduler));
            ValidationHelper.ValidateNonNullArgument(uiScheduler, nameof(uiScheduler));

            _loadingScheduler = loadingScheduler;
            _uiScheduler = uiScheduler;
            _pageLoaders = new List<PageLoader>();
            // -1 means no page has been requested yet. ContainsOnCurrentPage treats a negative
            // index as having no current page.
            CurrentPageIndex = -1;
        }

        #region INotifyCollectionChanged

        public event NotifyCollectionChangedEventHandler CollectionChanged;

        #endregion

        #region Properties

        public bool IsLoading
        {
            get => _isLoading;
            private set => SetValue(nameof(IsLoading), _isLoading != value, value, ref _isLoading);
        }

        public override bool IsFullyLoaded
        {
            get
            {
                // While a loader is pending or the count is unknown, the collection never reports
                // itself fully loaded.
                if (IsLoading || IsCountInvalid)
                    return false;

                var count = Count;
                if (count == 0)
                    return true;

                // The page count rounds up: Count 250 with PageSize 100 gives 2 + 1 = 3 pages that
                // must be present in Pages.
                var pageCount = count / PageSize;
                if (count % PageSize > 0)
                    pageCount++;

                return Pages.Count == pageCount;
            }
        }

        #endregion

        public override void Invalidate()
        {
            // Cancelling first means pending loaders see a cancelled token, so their callbacks
            // cannot refill pages after the base class clears them.
            Cancel();
            base.Invalidate();
        }

        /// <summary>
        /// Runs synchronously on the calling thread. It cancels pending loads, clears all pages,
        /// fetches the count directly if it is missing, and then fetches every item with one
        /// GetRange call.
        /// </summary>
        public override void LoadAllItems()
        {
            if (IsFullyLoaded)
                return;

            Cancel();
            ClearPages();

            if (!IsCountLoaded)
            {
                using (SuppressChangeNotifications())
                    Count = GetCountInternal(CancellationTokenSource.Token);
            }

            // The token comes from the source that Cancel just created, so this fetch is not
            // affected by the cancellation issued above.
            var data = ItemsProvider.GetRange(0, Count, CancellationTokenSource.Token);
            FillPages(data);
        }

        /// <summary>
        /// A count load is in progress exactly while a CountLoader is stored. Its callback and
        /// DoCancel both clear the field.
        /// </summary>
        protected override bool IsLoadingCount => _countLoader != null;

        protected override void LoadPage(int pageIndex)
        {
            // The token is captured now. A later Cancel replaces the source and cancels this
            // token, so the loader's callback skips its result.
            var data = new LoaderInputData(CancellationTokenSource.Token, ItemsProvider, pageIndex, PageSize);

            var loader = new PageLoader(
                input =>
                {
                    // Runs on the loading scheduler. Example: page 3 with PageSize 100 requests
                    // items 300 to 399. The exception filter swallows failures only when the token
                    // is not cancelled. A cancelled failure faults the task, and the
                    // OnlyOnRanToCompletion continuation then never runs.
                    try
                    {
                        var items = input.ItemsProvider.GetRange(input.PageIndex * input.PageSize, input.PageSize, input.CancellationToken);
                        return new LoaderOutputData(input, items);
                    }
                    catch (Exception) when (!input.CancellationToken.IsCancellationRequested)
                    {
                        // A failed load yields no output so the completion can drop the page.
                        return null;
                    }
                },
                output =>
                {
                    if (output == null)
                    {
                        // Removing the placeholder page makes the next GetItem request it again.
                        Pages.Remove(pageIndex);
                        Helper.Remove(_pageLoaders, l => l.PageIndex == pageIndex);
                        EnsureIsLoading();
                        return;
                    }

                    lock (_uiScheduler)
                    {
                        var input = output.InputData;
                        var index = input.PageIndex;

                        // If the provider returns null or an empty array, the null placeholder
                        // stays in Pages and its loader is still removed. GetItem then keeps
                        // returning the default item for that page without requesting it again.
                        if (!Helper.IsNullOrEmpty(output.Items))
                        {
                            var itemsProvider = input.ItemsProvider;
                            var pageSize = input.PageSize;
                            var ct = input.CancellationToken;

                            // The default item is reported as the old value, because GetItem
                            // returned it for the placeholder page.
                            var defaultItem = itemsProvider.GetDefaultItem(ct);
                            // The page is filled before the loop so that this[msgIndex] reads the
                            // new items. Example: page 2, size 100, i = 5 gives index 205.
                            FillPage(index, output.Items);

                            for (int i = 0; i < output.Items.Length; i++)
                            {
                                var msgIndex = i + (index * pageSize);
                                OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Replace, this[msgIndex], defaultItem, msgIndex));
                            }
                        }

                        // Dropping this page's loader and recomputing IsLoading may switch
                        // IsLoading off once the last pending page finishes.
                        Helper.Remove(_pageLoaders, l => l.PageIndex == index);
                        EnsureIsLoading();
                    }
                },
                data,
                _loadingScheduler,
                _uiScheduler);

            // The loader is recorded before it starts so that DoCancel can find it and remove its
            // placeholder page.
            _pageLoaders.Add(loader);

            // Before the count is known the loader stays queued. The count callback starts it
            // later.
            if (IsCountLoaded)
            {
                loader.Start();
            }
            else
            {
                // Only one count load runs at a time. Page requests made meanwhile simply queue
                // their loaders.
                if (!IsLoadingCount)
                {
                    var count = 0;
                    // The local variable keeps _count untouched, so IsCountLoaded stays false
                    // until the callback assigns Count.
                    GetCount(ref count);
                }
            }

            EnsureIsLoading();
        }

        protected void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            // Replace and Reset events are rejected until the count is known, because bound views
            // would read a meaningless Count.
            if (!IsCountLoaded)
                throw new InvalidOperationException("We must not fire collection changed event before items count is loaded.");

            CollectionChanged?.Invoke(this, e);
        }

        protected override void GetCount(ref int count)
        {
            // A caller that passes the backing field, as the base Count getter does, reads 0 items
            // until the loader's callback assigns the real count.
            count = 0;

            _countLoader = new CountLoader(
                ct =>
                {
                    try
                    {
                        // Runs on the loading scheduler. A failure while the token is cancelled
                        // faults the task, so the callback is skipped.
                        return GetCountInternal(ct);
                    }
                    catch (Exception) when (!ct.IsCancellationRequested)
                    {
                        // A failed count is reported as -1 so the callback can reset the loaders.
                        return -1;
                    }
                },
                result =>
                {
                    if (result < 0)
                    {
                        // Dropping the loaders and the invalid count lets the next access load again.
                        Cancel();
                        return;
                    }

                    // Both branches assign the count and clear the loader. Only the IsLoading
                    // branch raises Reset, after Count is set, because OnCollectionChanged
                    // requires a loaded count.
                    if (IsLoading)
                    {
                        Count = result;
                        _countLoader = null;

                        OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
                        EnsureIsLoading();
                    }
                    else
                    {
                        Count = result;
                        _countLoader = null;
                    }

                    // Each queued page loader now starts with the token it captured when created.
                    // IsStarted prevents a second start of loaders that are already running.
                    foreach (var l in _pageLoaders)
                    {
                        if (!l.IsStarted)
                            l.Start();
                    }
                },
                CancellationTokenSource.Token,
                _loadingScheduler,
                _uiScheduler);

            // The loader is stored before Start, so IsLoadingCount is already true when
            // EnsureIsLoading runs.
            _countLoader.Start();
            EnsureIsLoading();
        }

        /// <summary>
        /// Overridable count source used by both the asynchronous CountLoader and LoadAllItems.
        /// </summary>
        protected virtual int GetCountInternal(CancellationToken cancellationToken)
        {
            return ItemsProvider.GetCount(cancellationToken);
        }

        /// <summary>
        /// The base call cancels and replaces the token source first, so callbacks of the dropped
        /// loaders see cancellation and do nothing.
        /// </summary>
        protected override void DoCancel()
        {
            base.DoCancel();

            // When nothing is loading, there are no loaders or placeholders to drop.
            if (!IsLoading)
                return;

            if (_pageLoaders.Count > 0)
            {
                foreach (var l in _pageLoaders)
                {
                    // Removing the null placeholders makes the next GetItem with canLoad request
                    // these pages again.
                    Pages.Remove(l.PageIndex);
                }

                _pageLoaders.Clear();
            }

            if (_countLoader != null)
            {
                _countLoader = null;
                // The count goes back to -1, so the next Count access starts a fresh count load.
                InvalidateCount();
            }

            EnsureIsLoading();
        }

        private void EnsureIsLoading()
        {
            // IsLoading is derived, never set directly. It is true while any page or count loader
            // is pending.
            IsLoading = _pageLoaders.Count > 0 || _countLoader != null;
        }

        #region Fields and types

        /// <summary>
        /// Immutable snapshot of one page request, passed as task state, so the load does not read
        /// the collection's mutable fields from the loading thread.
        /// </summary>
        private class LoaderInputData
        {
            public LoaderInputData(CancellationToken cancellationToken, IItemsProvider<T> itemsProvider, int pageIndex, int pageSize)
            {
                ValidationHelper.ValidateNonNullArgument(cancellationToken, "cancellationTokenSource");
                ValidationHelper.ValidateNonNullArgument(itemsProvider, nameof(itemsProvider));

                CancellationToken = cancellationToken;
                ItemsProvider = itemsProvider;
                PageIndex = pageIndex;
                PageSize = pageSize;
            }

            public CancellationToken CancellationToken { get; private set; }
            public IItemsProvider<T> ItemsProvider { get; private set; }
            public int PageIndex { get; private set; }
            public int PageSize { get; private set; }
        }

        /// <summary>
        /// Pairs the fetched items with the request that produced them. A null instance stands for
        /// a failed load.
        /// </summary>
        private class LoaderOutputData
        {
            private readonly LoaderInputData _inputData;
            private readonly T[] _items;

            public LoaderOutputData(LoaderInputData inputData, T[] items)
            {
                _inputData = inputData;
                _items = items;
            }

            public LoaderInputData InputData => _inputData;
            public T[] Items => _items;
        }

        /// <summary>
        /// Holds an unstarted count task whose continuation runs on the assigning scheduler only
        /// after the task completes successfully and its token is not cancelled. Start hands the
        /// task to the loading scheduler and then releases the reference.
        /// </summary>
        private class CountLoader
        {
            private Task<int> _loadTask;
            private readonly TaskScheduler _loadingScheduler;
            private readonly TaskScheduler _assigningScheduler;
            private readonly CancellationToken _cancellationToken;

            public CountLoader(Func<CancellationToken, int> loadFunction, Action<int> assignFunction, CancellationToken cancellationToken, TaskScheduler loadingScheduler, TaskScheduler assigningScheduler)
            {
                ValidationHelper.ValidateNonNullArgument(cancellationToken, "cancellationTokenSource");

                _loadingScheduler = loadingScheduler;
                _assigningScheduler = assigningScheduler;
                _cancellationToken = cancellationToken;

                // The token is passed both as task state and as the task's cancellation token. A
                // task cancelled before it starts never runs the load function.
                _loadTask = new Task<int>(ct => loadFunction((CancellationToken)ct), cancellationToken, cancellationToken);
                _loadTask.ContinueWith(
                    t =>
                    {
                        // We assign result only in case that we were not cancelled...
                        // (this is just for case that our task would not be correctly canceled)
                        if (t.IsCanceled || _cancellationToken.IsCancellationRequested)
                            return;
                        // Reading Result is safe here because the continuation runs only on
                        // successful completion.
                        assignFunction(t.Result);
                    },
                    cancellationToken,
                    TaskContinuationOptions.OnlyOnRanToCompletion,
                    _assigningScheduler);
            }

            public void Start()
            {
                _loadTask.Start(_loadingScheduler);
                _loadTask = null;
            }
        }

        /// <summary>
        /// Same task-and-continuation pattern as CountLoader, for one page. It also records the
        /// page index so completion and DoCancel can find this loader.
        /// </summary>
        private class PageLoader
        {
            private Task<LoaderOutputData> _loadTask;
            private readonly TaskScheduler _loadingScheduler;
            private readonly TaskScheduler _assigningScheduler;
            private readonly CancellationToken _cancellationToken;
            private readonly int _pageIndex;

            public PageLoader(Func<LoaderInputData, LoaderOutputData> loadFunction, Action<LoaderOutputData> assignFunction, LoaderInputData input, TaskScheduler loadingScheduler, TaskScheduler assigningScheduler)
            {
                ValidationHelper.ValidateNonNullArgument(input.CancellationToken, "cancellationTokenSource");

                _pageIndex = input.PageIndex;
                _loadingScheduler = loadingScheduler;
                _assigningScheduler = assigningScheduler;
                _cancellationToken = input.CancellationToken;

                _loadTask = new Task<LoaderOutputData>(data => loadFunction((LoaderInputData)data), input, _cancellationToken);
                _loadTask.ContinueWith(
                    t =>
                    {
                        // We assign result only in case that we were not cancelled...
                        // (this is just for case that our task would not be correctly canceled)
                        if (t.IsCanceled || _cancellationToken.IsCancellationRequested)
                            return;
                        assignFunction(t.Result);
                    },
                    _cancellationToken,
                    TaskContinuationOptions.OnlyOnRanToCompletion,
                    _assigningScheduler);
            }

            public int PageIndex => _pageIndex;

            public bool IsCompleted => false;

            /// <summary>
            /// Start releases the task reference, so a null reference means the loader has been
            /// started.
            /// </summary>
            public bool IsStarted => _loadTask == null;

            /// <summary>
            /// Calling Start again after the first call does nothing.
            /// </summary>
            public void Start()
            {
                if (_loadTask != null)
                {
                    _loadTask.Start(_loadingScheduler);
                    _loadTask = null;
                }
            }
        }

        private bool _isLoading;
        private CountLoader _countLoader;
        private TaskScheduler _loadingScheduler;
        private TaskScheduler _uiScheduler;
        /// <summary>
        /// Pending page loads. There is at most one per page index, because EnsurePage calls
        /// LoadPage only for a page missing from Pages. Completion, failure and DoCancel each
        /// remove entries.
        /// </summary>
        private List<PageLoader> _pageLoaders;

        #endregion
    }
}
